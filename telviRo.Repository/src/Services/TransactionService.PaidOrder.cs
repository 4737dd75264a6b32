/*
 * Carries a saved order through payment and completion for TransactionService. PayProcessingMySql
 * saves the order, stores its id in the class's OrderId and on the shared Transaction, and then
 * runs Execute, so Execute sees the saved order's id. SetOrderSuccess records the station's last
 * receipt, queues the order id for syncing, renews stock for each item and prints the receipt. The
 * table, PMS and LMS hooks only write a log line.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;

namespace telviRo.Repository.Services
{
    public partial class TransactionService
    {
        public OrderLists SetOrderLists(OrderLists orderLists)
        {
            var order = MySqlORM.DB.GetRepository<OrderLists>().InsertOrUpdate(orderLists);
            // OrderId is class state kept for later steps and is set each time an order is saved.
            OrderId = order.Id;
            return order;
        }

        public void PayProcessingMySql(OrderModel orderModel, ref OrderLists order)
        {
            // The caller's order reference is replaced by the saved entity, so it holds the id
            // assigned on insert.
            order = SetOrderLists(order);
            Transaction.OrderId = order.Id;
            orderModel.OrderTransaction = Execute();
        }

        public OrderModel SetOrderSuccess(OrderModel orderModel)
        {
            // One key per station holds the latest order id, and each completed order overwrites
            // it.
            CSRedisORM.DB.Set($"last_receipt_{orderModel.Order.StationId}", orderModel.Order.Id);
            // Adding to a set means an order id queued twice is stored once.
            CSRedisORM.DB_SYNC.SAdd("OrderLists", orderModel.Order.Id);
            // An order with null Items skips stock renewal but is still printed.
            if (orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    OrderService.RenewStock(item);
                }
            }
            return new PrinterService(orderModel.Order.StationId).PrintReceipt(orderModel);
        }

        /// <summary>
        /// 订单完成后释放餐桌（本系统无餐桌, 只记录日志）
        /// </summary>
        public void CoverTable(OrderModel orderModel, string licenseType)
        {
            LogRecorder.WriteLog($"CoverTable skipped: no dining tables ({licenseType}), order {orderModel?.Order?.Id}");
        }

        /// <summary>
        /// 订单发送到 PMS（本系统无 PMS, 只记录日志）
        /// </summary>
        public void PmsOrder(OrderModel orderModel)
        {
            LogRecorder.WriteLog($"PmsOrder skipped: no PMS, order {orderModel?.Order?.Id}");
        }

        /// <summary>
        /// 订单发送到 LMS（本系统无 LMS, 只记录日志）
        /// </summary>
        public void SentOrderToLms(OrderModel orderModel)
        {
            LogRecorder.WriteLog($"SentOrderToLms skipped: no LMS, order {orderModel?.Order?.Id}");
        }
    }
}
