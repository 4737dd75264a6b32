/*
 * Lists a customer's transactions in two queries: the ids of that customer's orders are fetched
 * first, then every transaction whose OrderId is among them.
 */
using System.Collections.Generic;
using telviRo.Common.DB;
using telviRo.Entity;

namespace telviRo.Repository.Services
{
    public class MySqlGeneral
    {
        public List<Transactions> GetCustomerTranList(string customerId)
        {
            var orderIds = MySqlORM.DB.Select<OrderLists>().Where(o => o.CustomerId == customerId).ToList(o => o.Id);
            return MySqlORM.DB.Select<Transactions>().Where(t => orderIds.Contains(t.OrderId)).ToList();
        }
    }
}
