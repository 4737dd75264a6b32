/*
 * Handles tip adjustment, void, EBT balance inquiry and payment decline requests. Each handler
 * deserializes a TransactionModel from this.Data, attaches the payment terminal where one is
 * configured, and hands the model to TransactionService.Execute, treating a result without an Id
 * as a failure. Void and DeclinePayment first load the cached order JSON from Redis, falling back
 * to the RedisData table, then give the original transaction status -1 and reload the order's
 * successful Pay transactions. Void then rewrites the order's adjust fee, CDP and SDP, restocks
 * items, reverses gift card, house account and loyalty effects, and prints a receipt, while
 * EbtBalance prints a balance receipt. Results are returned as strings built by ResponseBuilder
 * with the current router.
 */
using FreeSql;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.ShareData;

namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
        /// <summary>
        /// Applies a tip adjustment by running the request through TransactionService; the terminal
        /// comes from the station's configured Terminal, not from the request. Failures inside the
        /// try, including a result without an Id, become an error response with code 402 that
        /// carries the still-empty OrderModel.
        /// </summary>
        public string AdjustTips()
        {
            string orderId = string.Empty;
            var response = new OrderModel();
            var transaction = SerializeData.DeserializeObject<TransactionModel>(this.Data);
            transaction.OperatorId = this.UserId;
            transaction.ShiftId = this.ShiftId;
            // The station must exist; an unknown StationId returns "Station Not Found" before any
            // terminal lookup or payment call.
            var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == transaction.StationId).ToOne();
            if (station == null)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Station Not Found");
            }
            // A station with no Terminal leaves transaction.Terminal and IsStandAlone as they were
            // deserialized.
            if (!string.IsNullOrEmpty(station.Terminal))
            {
                var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
                transaction.Terminal = terminal;
                transaction.IsStandAlone = terminal.IsStandAlone;

            }

            try
            {
                var orderTransactionService = new TransactionService(transaction);
                // The service's OrderId is set to the empty string declared at the top of the
                // method.
                orderTransactionService.OrderId = orderId;
                var orderTransaction = orderTransactionService.Execute();

                // Success requires a non-empty Id on the returned transaction; otherwise its Notes
                // text becomes the exception message caught below.
                if (orderTransaction != null && orderTransaction.Id != null && !string.IsNullOrEmpty(orderTransaction.Id))
                {

                }
                else
                {
                    throw new InvalidOperationException(transaction == null ? "Transaction Not Found" : orderTransaction.Notes);
                }
                response.OrderTransaction = orderTransaction;
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Success(response);


            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .WithCode(402)
                    .WithData(response)
                    .Error($"{ex.Message}");
            }


        }

        /// <summary>
        /// Voids a payment. After the void transaction succeeds, it retires the original,
        /// recomputes the order's paid totals and fees from the remaining successful payments, and
        /// reverses stock, gift card credits, house account credit and loyalty. It then prints a
        /// receipt and returns the recalculated order.
        /// </summary>
        public string Void()
        {
            var transaction = SerializeData.DeserializeObject<TransactionModel>(this.Data);
            var payTransaction = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == transaction.Id).ToOne();
            transaction.OperatorId = this.UserId;
            // The request is turned into a void: status -1, Void type, and TransRefId pointing at
            // the transaction being voided, whose Id the request carries.
            transaction.Status = -1;
            transaction.TransType = (sbyte)TransactionType.Void;
            transaction.TransRefId = transaction.Id;
            transaction.ShiftId = this.ShiftId;
            var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == transaction.StationId).ToOne();
            if (station == null)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Station Not Found");
            }

            if (transaction == null)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Transaction Not Found");
            }

            if (string.IsNullOrEmpty(transaction.OrderId))
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Order Not Found");
            }


            // The terminal comes from the request's TerminalId; an empty value or "-1" means no
            // terminal is attached.
            if (!string.IsNullOrEmpty(transaction.TerminalId) && transaction.TerminalId != "-1")
            {
                var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == transaction.TerminalId).ToOne();
                transaction.Terminal = terminal;
                transaction.IsStandAlone = terminal.IsStandAlone;

            }

            // The order snapshot is read from Redis by RedisId. If Redis has no value, it is read
            // from the RedisData row with the same key. Without either, the void stops with "Order
            // Not Found" before any payment call.
            string key = transaction.RedisId;
            String json = CSRedisORM.DB.Get(key);
            if (json == null)
            {
                var d = MySqlORM.DB.Select<RedisData>().Where(d => d.RedisKey == key).ToOne();
                if (d != null && d.Data != null)
                    json = d.Data;
            }

            if (json == null)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Order Not Found");
            }
            var orderModel = SerializeData.DeserializeObject<OrderModel>(json);

            // The snapshot's transaction is replaced with the stored original transaction row, and
            // its operator with the current user, so the later credit and printing steps use
            // database values.
            orderModel.OrderTransaction = MySqlORM.DB.Select<Transactions>().Where(u => u.Id == transaction.Id).ToOne();
            orderModel.Order.Operator = MySqlORM.DB.Select<Users>().Where(u => u.Id == transaction.OperatorId).ToOne();


            var orderTransactionService = new TransactionService(transaction);
            var orderTransaction = orderTransactionService.Execute();

            if (orderTransaction != null && orderTransaction.Id != null && !string.IsNullOrEmpty(orderTransaction.Id))
            {

            }
            else
            {
                // Here the failure is returned directly rather than thrown, so no 402 code is set.
                return this.ResponseBuilder.WithRouter(this.Router).Error(orderTransaction == null ? "Transaction Not Found" : orderTransaction.Notes);
            }


            // The original transaction is set to status -1 only after the void succeeds and before
            // the pay list is reloaded, so the reload below sees the updated status.
            if (transaction != null && transaction.Id != null)
                MySqlORM.DB.Update<Transactions>().Set(t => t.Status == -1).Where(t => t.Id == transaction.Id).ExecuteAffrows();

            // Reloads the order's Pay transactions with Success status, including their terminals;
            // every sum below is taken from this list.
            var orderTransactions = MySqlORM.DB.Select<Transactions>()
                .Where(t => t.OrderId == transaction.OrderId)
                .Where(t => t.TransType == (sbyte)TransactionType.Pay)
                .Where(t => t.Status == (sbyte)OrderTransactionStatus.Success)
                .Include(t => t.Terminal)
                .ToList();


            orderModel.Order.Transactions = orderTransactions;
            orderModel.Order.TotalPaid = orderTransactions.Sum(p => p.ApproveAmount);

            // The adjust fee comes from the pay service using the refreshed list and is written to
            // the order row at once, then mirrored on the model.
            var adjustFee = this.orderPayService.GetAdjustFees(orderModel, orderTransactions, orderModel.Order);
            MySqlORM.DB.Update<OrderLists>(transaction.OrderId)
                .Set(o => o.AdjustFee == adjustFee)
                .ExecuteAffrows();

            decimal total = orderModel.Order.Total;
            // Only positive CDP and SDP values are summed; for example, payments with CDP 3, 0 and
            // 2 give totalCdp 5.
            decimal totalCdp = orderTransactions.Where(t => t.CDP > 0).Sum(p => p.CDP);
            decimal totalSD = orderTransactions.Where(t => t.SDP > 0).Sum(p => p.SDP);

            decimal paid = orderTransactions.Sum(p => p.ApproveAmount);

            total -= paid - totalCdp;

            orderModel.Order.AdjustFee = adjustFee;
            orderModel.Order.Transactions = orderTransactions;
            orderModel.Order.TotalPaid = orderTransactions.Sum(p => p.ApproveAmount);
            // EbtPaid sums ApproveAmount for EBT tender only.
            orderModel.Order.EbtPaid = orderTransactions.Where(t => t.TenderType == (sbyte)OrderPayType.PAY_EBT).Sum(p => p.ApproveAmount);

            orderModel.Order.TotalCDP = totalCdp;

            orderModel.Order.SDP = totalSD;
            // The model's per-order CDP is reset to 0 while TotalCDP holds the summed value; the
            // database row instead receives the summed CDP and SDP.
            orderModel.Order.CDP = 0;

            if (orderModel.Order.Items != null)
            {
                // EBT item and tax totals are recomputed only when the snapshot has items, and
                // each item is then returned to stock.
                orderModel.Order.EbtItemTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Total);
                orderModel.Order.EbtTaxTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Tax);
                foreach (var item in orderModel.Order.Items)
                {
                    OrderService.ReturnStock(item);
                }
            }


            MySqlORM.DB.Update<OrderLists>()

                .Set(o => o.CDP, totalCdp)
                .Set(o => o.SDP, totalSD)
                .Where(o => o.Id == orderModel.Order.Id)
                .ExecuteAffrows();

            // The pay service re-evaluates order status from the refreshed pay list, after the
            // totals and the row update.
            this.orderPayService.ValifyOrderStatus(orderModel, orderTransactions);

            Task.Run(() =>
            {
            });


            // For a completed conversion order, every successful gift card transaction on the
            // order is reversed inside one database transaction. A missing card throws, which
            // rolls back the card updates and propagates out of Void.
            if (orderModel.Order.OrderType == (sbyte)OrderType.ConversionOrder && orderModel.Order.Status == (sbyte)OrderStatus.Completed)
            {
                var transactions = MySqlORM.DB.GetRepository<GiftCardTransactions>().Where(l => l.OrderId == orderModel.Order.Id).Where(l => l.Status == (sbyte)GiftcardTransactionStatus.Success).ToList();

                if (transactions.Any())
                {
                    MySqlORM.DB.Transaction(() =>
                    {
                        foreach (var card in transactions)
                        {
                            var giftcard = MySqlORM.DB.Select<GiftcardLists>().Where(c => c.Id == card.CardId).ToOne();
                            if (giftcard == null)
                            {
                                throw new InvalidDataException("Card Not Found");
                            }

                            // The Void log mirrors the original with negated Sales and Transaction
                            // values. The card's Credits drop by the original Transaction amount:
                            // Credits 50 and Transaction 20 give a Balance of 30, which is then
                            // written to the card.
                            var giftCardLogs = new GiftCardTransactions();
                            giftCardLogs.Type = (sbyte)GiftcardTransactionType.Void;
                            giftCardLogs.OrderId = card.OrderId;
                            giftCardLogs.CardId = card.CardId;
                            giftCardLogs.CardNumber = card.CardNumber;
                            giftCardLogs.Sales = -card.Sales;
                            giftCardLogs.Transaction = -card.Transaction;
                            giftCardLogs.Balance = giftcard.Credits - card.Transaction;
                            giftCardLogs.Status = (sbyte)GiftcardTransactionStatus.Success;
                            MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(giftCardLogs);
                            MySqlORM.DB.Update<GiftcardLists>().Set(g => g.Credits, giftCardLogs.Balance).Where(g => g.Id == card.CardId).ExecuteAffrows();
                        }

                    });
                }


            }

            // For a completed house-account order, the member named by the void result's
            // DefinitionId gets credit back equal to the original approved amount minus its CDP;
            // for example, 105 approved with 5 CDP returns 100.
            if (orderModel.Order.OrderType == (sbyte)OrderType.HouseAccount && orderModel.Order.Status == (sbyte)OrderStatus.Completed)
            {

                var voidCredits = orderModel.OrderTransaction.ApproveAmount - orderModel.OrderTransaction.CDP;
                MySqlORM.DB.Update<HouseAccountMember>(orderTransaction.DefinitionId)
                    .Set(u => u.Credits + voidCredits)
                    .ExecuteAffrows();
            }

            // Loyalty is reversed, then the void receipt is printed from the model before the
            // model is recalculated for the response.
            var orderService = new OrderService();
            orderService.LoyaltyVoid(orderModel);

            var printerService = new PrinterService(this.StationId);

            printerService.PrintVoidReceipt(orderModel);
            orderModel = orderService.CalculateOrder(orderModel);

            return this.ResponseBuilder.WithRouter(this.Router)
                .Success(orderModel);




        }


        /// <summary>
        /// Runs an EBT balance inquiry through TransactionService and prints the result. Standalone
        /// terminals are rejected before any call, and all failures inside the try return code 402.
        /// </summary>
        public string EbtBalance()
        {
            var transaction = SerializeData.DeserializeObject<TransactionModel>(this.Data);
            transaction.OperatorId = this.UserId;
            transaction.ShiftId = this.ShiftId;
            var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == transaction.StationId).ToOne();
            if (station == null)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Station Not Found");
            }

            if (!string.IsNullOrEmpty(station.Terminal))
            {
                var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
                transaction.Terminal = terminal;
                transaction.IsStandAlone = terminal.IsStandAlone;

            }


            try
            {
                // When the station has no terminal, IsStandAlone keeps its deserialized value, so
                // this check uses whatever the request sent.
                if (transaction.IsStandAlone == (sbyte)WhetherEnumType.Yes)
                {
                    throw new InvalidDataException("Function not support");
                }
                var orderTransactionService = new TransactionService(transaction);
                var orderTransaction = orderTransactionService.Execute();

                if (orderTransaction != null && orderTransaction.Id != null && !string.IsNullOrEmpty(orderTransaction.Id))
                {

                }
                else
                {
                    throw new InvalidOperationException(transaction == null ? "Transaction Not Found" : orderTransaction.Notes);
                }

                var printerService = new PrinterService(this.StationId);
                // The receipt model is built from scratch: only the station, station name, store
                // information and the balance transaction are filled.
                var order = new OrderModel();

                var orderInfo = new OrderListModel();
                orderInfo.StationId = orderTransaction.StationId;
                // The station is read again using the result's StationId; if it is not found, the
                // station name prints empty.
                var station1 = MySqlORM.DB.Select<SettingStations>().Where(s => s.Id == orderInfo.StationId).ToOne();
                if (station1 != null)
                {
                    orderInfo.StationName = station1.Name;
                }
                else
                {
                    orderInfo.StationName = "";
                }
                order.Order = orderInfo;
                order.StoreInformation = StoreCache.StoreInformation;
                order.OrderTransaction = orderTransaction;
                printerService.PrintEbtBalanceReceipt(order);

                return this.ResponseBuilder.WithRouter(this.Router)
                    .Success(orderTransaction);
            }
            catch (Exception ex)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .WithCode(402)
                    .Error($"{ex.Message}");
            }


        }

        /**
         * This method decline pay action
         */
        public string DeclinePayment()
        {
            // Loads the order snapshot the same way Void does, then runs the decline through
            // TransactionService without operator, shift or station setup. It marks the original
            // transaction -1 and re-evaluates order status, and it returns the transaction, not
            // the order.
            var transaction = SerializeData.DeserializeObject<TransactionModel>(this.Data);
            string key = transaction.RedisId;
            String json = CSRedisORM.DB.Get(key);
            if (json == null)
            {
                var d = MySqlORM.DB.Select<RedisData>().Where(d => d.RedisKey == key).ToOne();
                if (d != null && d.Data != null)
                    json = d.Data;
            }

            if (json == null)
            {
                return this.ResponseBuilder.WithRouter(this.Router)
                    .Error("Order Not Found");
            }
            var orderModel = SerializeData.DeserializeObject<OrderModel>(json);

            orderModel.OrderTransaction = MySqlORM.DB.Select<Transactions>().Where(u => u.Id == transaction.Id).ToOne();
            orderModel.Order.Operator = MySqlORM.DB.Select<Users>().Where(u => u.Id == transaction.OperatorId).ToOne();

            if (!string.IsNullOrEmpty(transaction.TerminalId) && transaction.TerminalId != "-1")
            {
                var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == transaction.TerminalId).ToOne();
                transaction.Terminal = terminal;
                transaction.IsStandAlone = terminal.IsStandAlone;

            }
            var orderTransactionService = new TransactionService(transaction);
            var orderTransaction = orderTransactionService.Execute();
            // The result's OrderId is overwritten with the request's OrderId before the success
            // check.
            if (orderTransaction != null)
                orderTransaction.OrderId = transaction.OrderId;
            if (orderTransaction != null && orderTransaction.Id != null && !string.IsNullOrEmpty(orderTransaction.Id))
            {

            }
            else
            {
                return this.ResponseBuilder.WithRouter(this.Router).Error(orderTransaction == null ? "Transaction Not Found" : orderTransaction.Notes);
            }


            if (transaction != null && transaction.Id != null)
                MySqlORM.DB.Update<Transactions>().Set(t => t.Status == -1).Where(t => t.Id == transaction.Id).ExecuteAffrows();

            // Unlike in Void, the reloaded list only feeds the status check; totals, fees, stock
            // and credits are not touched.
            var orderTransactions = MySqlORM.DB.Select<Transactions>()
                .Where(t => t.OrderId == transaction.OrderId)
                .Where(t => t.TransType == (sbyte)TransactionType.Pay)
                .Where(t => t.Status == (sbyte)OrderTransactionStatus.Success)
                .Include(t => t.Terminal)
                .ToList();

            this.orderPayService.ValifyOrderStatus(orderModel, orderTransactions);

            return this.ResponseBuilder.WithRouter(this.Router)
                .Success(orderTransaction);




        }
    }
}
