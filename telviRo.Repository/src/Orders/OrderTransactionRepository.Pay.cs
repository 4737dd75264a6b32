/*
 * Stamps a payment request with the current operator, shift and station, applies the station's
 * terminal, and runs it through TransactionService to get a transaction id. SemiPay deserializes
 * Data and, only if it gets the shared lock without waiting, hands the request to
 * SemiPayProcessing and wraps the result in a router response.
 */
using FreeSql;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using telviRo.Common.DB;
using telviRo.Common.Extensions;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;

namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {

        /// <summary>
        /// 支付
        /// </summary>
        /// <returns></returns>
        public string PayProcessing(TransactionModel orderTransaction, bool isOrder = false)
        {
            orderTransaction.OperatorId = UserId;
            orderTransaction.ShiftId = ShiftId;
            orderTransaction.StationId = StationId;
            // A missing station stops payment before any terminal lookup or service call.
            var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == orderTransaction.StationId).ToOne();
            if (station == null)
                throw new InvalidDataException("Station Not Found");

            if (!string.IsNullOrEmpty(station.Terminal))// 优先使用当前工作站上设定的终端机，设定的那个终端机类型覆盖之
            {
                var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
                if (terminal != null)
                {
                    orderTransaction.Terminal = terminal;
                    // A request already flagged stand-alone (1) keeps that flag; any other value
                    // takes the terminal's setting.
                    if (orderTransaction.IsStandAlone != 1)
                        orderTransaction.IsStandAlone = terminal.IsStandAlone;
                }
            }
            var service = new TransactionService(orderTransaction);
            service.OrderId = orderTransaction.OrderId;

            Transactions transaction;
            string tId;
            try
            {
                transaction = service.Execute(null);

                // A result without an id counts as failure, and its Notes become the error
                // message.
                if (transaction == null || transaction.Id == null || string.IsNullOrEmpty(transaction.Id))
                {
                    throw new InvalidDataException((transaction == null) ? "Transaction Not Found" : transaction.Notes);
                }

                tId = transaction.Id;
            }

            catch (Exception ex)
            {
                // Every failure, including the checks above, is rethrown as InvalidDataException
                // with only the original message.
                throw new InvalidDataException(ex.Message);
            }
            return tId;
        }

        public string SemiPay()
        {
            //方便发生异常时打印orderData
            var orderModel = new OrderModel();
            var data = SerializeData.DeserializeObject<TransactionModel>(Data);

            var lockTaken = false;
            try
            {
                // TryEnter returns at once, so a concurrent call skips processing and returns an
                // empty string instead of waiting.
                System.Threading.Monitor.TryEnter(lockObject, ref lockTaken);
                if (lockTaken)
                {
                    orderModel = SemiPayProcessing(data);
                    return ResponseBuilder.WithRouter(Router).Success(orderModel);
                }

                return "";
            }
            catch (Exception ex)
            {
                // orderModel is reassigned only when SemiPayProcessing returns, so after a failure
                // this sends the empty model.
                return ResponseBuilder.WithRouter(Router)
                    .WithCode(402)
                    .WithData(orderModel)
                    .Error(ex.Message);
            }
            finally
            {
                // 总是确保释放锁，即使发生异常
                if (lockTaken)
                {
                    // Exit runs only when the lock was taken, because releasing an unheld Monitor
                    // throws.
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

    }
}
