/*
 * Serves order-exchange requests. The constructor copies one RequestModel's fields onto the
 * instance and prepares a ResponseBuilder tagged with the request's recall and station. Each
 * public method then reads the request body (Data) or query string (Parameters), runs a FreeSql
 * query through MySqlORM.DB against OrderLists or OrderExchangeItems, and returns the response
 * string from ResponseBuilder with the request's Router attached. All methods share the builder
 * and these fields, so an instance is meant to handle the single request it was built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using FreeSql.Internal.Model;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Repository.Services;
using System.Web;

namespace telviRo.Repository.Orders
{
    public class OrderExchangeRepository
    {
        /// <summary>
        /// Built once in the constructor and reused by every method, so the recall and station set
        /// there appear on each response.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }
        public delegate long SendMSG(string buffer);
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        public string? Parameters { get; set; }
        public string? Recall { get; set; }
        public string? StationId { get; set; }
        public string? ShiftId { get; set; }
        public bool IsLogin { get; set; }
        public SendMSG? SendSocketMSG { get; set; }
        public List<string> IgnoreLogin { get; set; } = new();

        public OrderExchangeRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            this.Data = request.Body?.ToString();
            this.Key = request.Key;
            this.Token = request.Token;
            this.Router = request.Router;
            this.Parameters = request.Parameters;
            this.UserId = request.UserId;
            // A missing station becomes an empty string, so SetStation below always receives a
            // non-null value.
            this.StationId = request.StationId ?? string.Empty;
            this.ShiftId = request.ShiftId;
            this.ResponseBuilder = new();
            this.ResponseBuilder.SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }

        public string GetOne()
        {
            // Data holds the order id here. Only orders with PaymentStatus 1 are returned, and
            // their items and transactions are loaded in the same call.
            var order = MySqlORM.DB.Select<OrderLists>()
                .Where(order => (int)order.PaymentStatus == 1)
                .Where(order => order.Id == this.Data)
                .IncludeMany(order => order.Items)
                .IncludeMany(order => order.TransactionList)
                .ToOne();
            if (order != null)
            {
                var orderService = new OrderService();
                var data = orderService.GetOne(order);
                // For each item, the refunded and exchanged quantities are summed from their own
                // tables and matched on both item id and order id. For example, refund rows with
                // quantities 1 and 2 give RefundedQuantity 3.
                if (data.Order.Items != null)
                {
                    foreach (var item in data.Order.Items)
                    {
                        item.RefundedQuantity = (int)(MySqlORM.DB.Select<OrderItemRefunds>()
                        .Where(o => o.RefId == item.Id)
                        .Where(o => o.OrderId == order.Id)
                        .Sum(i => i.Quantity));
                        item.ExchangedQuantity = (int)(MySqlORM.DB.Select<OrderExchangeItems>()
                        .Where(o => o.ExchangeItemId == item.Id)
                        .Where(o => o.RefOrderId == order.Id)
                        .Sum(i => i.Quantity));
                    }
                }
                return ResponseBuilder.WithRouter(this.Router).Success(data);
            }
            else
            {
                // An unknown id and an order whose PaymentStatus is not 1 both end here.
                return ResponseBuilder.WithRouter(this.Router).Error("Get Order Failed");
            }
        }

        public string GetAll()
        {
            DynamicFilterInfo? filter = null;
            // Parameters is parsed as a URL query string, for example
            // "page=2&perpage=20&filter={...}".
            var getString = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // The default page of 0 skips paging below, so every matching row is returned. A page
            // value that is missing or not a number also gives 0.
            int page = int.TryParse(getString.Get("page"), out var p) ? p : 0;
            int perpage = int.TryParse(getString.Get("perpage"), out var pp) ? pp : 10;
            var searchCondition = getString.Get("filter");
            if (searchCondition != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(searchCondition);
            var query = MySqlORM.DB.Select<OrderExchangeItems>();

            if (filter != null && filter.Filters.Count > 0)
            {
                query.WhereDynamicFilter(filter);
            }
            // Counts before paging, so total is the number of filtered rows, not the size of the
            // page.
            query.Count(out var total);
            // FreeSql pages start at 1, so page=2, perpage=20 returns rows 21 to 40.
            if (page > 0 && perpage > 0) query.Page(page, perpage);
            query.OrderByDescending(c => c.Id);
            var items = query.ToList();
            return ResponseBuilder.WithRouter(this.Router).WithTotal(total).Success(items);
        }

        public string Create()
        {
            var item = SerializeData.DeserializeObject<OrderExchangeItems>(Data);
            // InsertOrUpdate decides by the entity's key whether to insert or update, so Create
            // and UpdateOrCreate behave the same.
            var created = MySqlORM.DB.GetRepository<OrderExchangeItems>().InsertOrUpdate(item);
            if (created != null)
            {
                return ResponseBuilder.WithRouter(this.Router).Success(created);
            }

            return ResponseBuilder.WithRouter(this.Router).Error("Create Failed");
        }

        public string Update()
        {
            var item = SerializeData.DeserializeObject<OrderExchangeItems>(Data);
            // SetSource matches the row on the deserialized item's primary key. When no row
            // matches, 0 rows are affected and the error branch runs.
            var updated = MySqlORM.DB.Update<OrderExchangeItems>()
                .SetSource(item)
                .ExecuteAffrows();
            if (updated > 0)
            {
                return ResponseBuilder.WithRouter(this.Router).Success(updated);
            }
            else
            {
                return ResponseBuilder.WithRouter(this.Router).Error("Update Failed");
            }
        }

        public string UpdateOrCreate()
        {
            var item = SerializeData.DeserializeObject<OrderExchangeItems>(Data);
            var created = MySqlORM.DB.GetRepository<OrderExchangeItems>().InsertOrUpdate(item);
            if (created != null)
            {
                return ResponseBuilder.WithRouter(this.Router).Success(created);
            }

            return ResponseBuilder.WithRouter(this.Router).Error("UpdateOrCreate Failed");
        }

        public string Remove(string id)
        {
            // Deletes by exact id. On success, the response echoes the id instead of the removed
            // row.
            var removed = MySqlORM.DB.Delete<OrderExchangeItems>()
                .Where(item => item.Id == id)
                .ExecuteAffrows();
            if (removed > 0)
            {
                return ResponseBuilder.WithRouter(this.Router).Success(id);
            }
            else
            {
                return ResponseBuilder.WithRouter(this.Router).Error("Remove Failed");
            }
        }
    }
}
