using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;

namespace telviRo.Repository.Services
{
    public partial class TransactionService
    {
        public OrderLists SetOrderLists(OrderLists orderLists)
        {
            var order = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(orderLists);
            OrderId = order.Id;
            return order;
        }

        public void PayProcessingMySql(OrderModel orderModel, ref OrderLists order)
        {
            order = SetOrderLists(order);
            Transaction.OrderId = order.Id;
            orderModel.OrderTransaction = Execute();
        }

        public OrderModel SetOrderSuccess(OrderModel orderModel)
        {
            CSRedisORM.DB.Set($"last_receipt_{orderModel.Order.StationId}", orderModel.Order.Id);
            if (orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    OrderService.RenewStock(item);
                }
            }
            return new PrinterService(orderModel.Order.StationId).PrintReceipt(orderModel);
        }
    }
}
