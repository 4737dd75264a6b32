/*
 * Handles signature capture, signature storage and refund-style payments for orders. Each public
 * method reads the request payload from Data into a TransactionModel, runs it through
 * TransactionService.Execute, and wraps the result with ResponseBuilder for the current Router.
 * Refund also needs the order cached in Redis under RedisId. It writes the payment and the order
 * row in one database transaction, then rebuilds the paid totals from approved transactions. It
 * saves them back and starts printing, email, loyalty and gift card or house account updates.
 * RefundForce runs only the payment, with no order lookup.
 */
using System;
using System.Collections.Generic;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.Model;
using System.Linq;
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using System.IO;
using System.Diagnostics;
using System.Reflection.Metadata.Ecma335;
using static telviRo.Common.Enum.GiftcardEnum;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace telviRo.Repository.Orders
{
    public partial class OrderTransactionRepository
    {
        /// <summary>
        /// Runs the payload transaction and returns it on success; any failure surfaces to the
        /// caller as an InvalidDataException that carries only a message.
        /// </summary>
        public string Signature()
        {
            TransactionModel orderTransaction = SerializeData.DeserializeObject<TransactionModel>(Data);

            // Terminal is looked up only when the payload did not carry one but did carry an id;
            // otherwise it stays as supplied, possibly null.
            if (orderTransaction.Terminal == null && !string.IsNullOrEmpty(orderTransaction.TerminalId))
                orderTransaction.Terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == orderTransaction.TerminalId).ToOne();

            TransactionService payService = new TransactionService(orderTransaction);
            Transactions? transaction = null;
            try
            {
                transaction = payService.Execute();
                // A result without an Id counts as a failed payment, and its Notes become the
                // error message.
                if (transaction == null || (transaction.Id == null || string.IsNullOrEmpty(transaction.Id)))
                {
                    throw new InvalidDataException(transaction == null ? "Transaction Not Found" : transaction.Notes);
                }

            }
            catch (Exception e)
            {
                // Exceptions thrown just above are caught here too, so every failure from Execute
                // reaches callers as InvalidDataException with only the message.
                throw new InvalidDataException(e.Message);
            }

            string response = ResponseBuilder.WithRouter(Router).Success(transaction);
            return response;
        }

        /// <summary>
        /// Stores the trimmed signature and links it to the transaction whose Id is in the payload.
        /// The response holds a new Transactions whose only set field is SignatureId, and that
        /// field is left unset when no signature was sent or saving failed.
        /// </summary>
        public string SaveSignature()
        {
            var transactionData = SerializeData.DeserializeObject<TransactionModel>(Data);
            Transactions transaction = new Transactions();

            if (!string.IsNullOrEmpty(transactionData.Signature))
            {
                try
                {
                    var sign = new TransactionSignatures();
                    sign.Signature = SignatureCutter.Cut(transactionData.Signature);
                    var result = MySqlORM.DB.GetRepository<TransactionSignatures>().InsertOrUpdate(sign);
                    transaction.SignatureId = result.Id;

                   // Matches on the payload Id, so an unknown Id updates zero rows without raising
                   // an error.
                   var num =  MySqlORM.DB.Update<Transactions>().Where(t=>t.Id == transactionData.Id).Set(t => t.SignatureId == transaction.SignatureId).ExecuteAffrows();

                }
                catch (Exception e)
                {
                    // Storage errors are only written to debug output, and the method still
                    // returns a success response.
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
            }

            string response = ResponseBuilder.WithRouter(Router).Success(transaction);
            return response;
        }

        /// <summary>
        /// Applies a payment to a cached order, persists the order row, recalculates paid totals
        /// and returns the updated cached order model.
        /// </summary>
        public string Refund()
        {
            string id = string.Empty;

            TransactionModel orderTransaction = SerializeData.DeserializeObject<TransactionModel>(Data);

            orderTransaction.OperatorId = this.UserId;
            orderTransaction.ShiftId = this.ShiftId;
            List<SettingParameters> setting = MySqlORM.DB.Select<SettingParameters>().ToList();

            // Amount is made non-negative before use, so -25.00 becomes 25.00.
            orderTransaction.Amount = Math.Abs(orderTransaction.Amount);
            var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == orderTransaction.StationId).ToOne();
            if (station == null)
            {
                return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
            }

            // The Redis key must exist before its value is read and deserialized below.
            if (!CSRedisORM.DB.Exists(orderTransaction.RedisId))
            {
                return ResponseBuilder.WithRouter(Router).Error("No Order Found");
            }

            // A terminal configured on the station replaces any terminal sent in the payload.
            if (!string.IsNullOrEmpty(station.Terminal))
            {
                var terml = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
                orderTransaction.Terminal = terml;
                orderTransaction.IsStandAlone = terml.IsStandAlone;
            }

            var key = orderTransaction.RedisId;
            var rediskv = CSRedisORM.DB.Get(key);
            var defOrder = SerializeData.DeserializeObject<OrderModel>(rediskv);
            try
            {
                #region 事物处理
                // Removed orders are refused just like missing ones.
                if (defOrder.Order == null || defOrder.Order.Status == (int)OrderEnum.Status.Removed)
                {
                    return ResponseBuilder.WithRouter(Router).Error("No Order Found");
                }

                // The stored order row found by Redis key supplies the Id and hold flag. Without
                // one, the payload OrderId and the cached hold flag are used.
                var lastOrder = MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne();
                id = lastOrder == null ? orderTransaction.OrderId : lastOrder.Id;
                var ishold = lastOrder == null ? defOrder.Order.IsHoldPayment : lastOrder.IsHoldPayment;
                OrderLists orderLists = new OrderLists();
                orderLists.Id = id;

                orderLists.OrderType = defOrder.Order.OrderType;
                orderLists.OperatorId = defOrder.Order.OperatorId;
                orderLists.CustomerId = defOrder.Order.CustomerId;
                orderLists.Subtotal = defOrder.Order.Subtotal;
                orderLists.Tax = defOrder.Order.Tax;
                orderLists.AdjustFee = defOrder.Order.AdjustFee;
                orderLists.Total = defOrder.Order.Total;
                orderLists.OrderDiscount = defOrder.Order.OrderDiscount;
                orderLists.ItemDiscount = defOrder.Order.ItemDiscount;
                orderLists.StationId = defOrder.Order.StationId;
                orderLists.Notes = defOrder.Order.Notes;
                orderLists.StationId = defOrder.Order.StationId;
                // A null cached status defaults to 1.
                orderLists.Status = defOrder.Order.Status == null ? 1 : defOrder.Order.Status;
                orderLists.IsHoldPayment = ishold;
                orderLists.PaymentStatus = (sbyte)0;
                orderLists.RedisKey = key;
                orderLists.ShiftId = ShiftId;


                OrderPayResponseModel orderPayResponseModel = new OrderPayResponseModel();
                orderPayResponseModel.SelectedKey = defOrder.SelectedKey;

                if (orderTransaction.Amount < 0)
                {
                    throw new InvalidOperationException("Payment Amount Cannot Be Negative");
                }
                var paymentService = new TransactionService(orderTransaction);
                decimal AdjustFee;
                OrderLists order_ = new OrderLists();
                // A failed payment throws before SetOrderLists runs, so the order row is written
                // only after Execute returns a transaction with an Id.
                MySqlORM.DB.Transaction(() =>
                {
                    var payResult = paymentService.Execute();
                    if (payResult == null || string.IsNullOrEmpty(payResult.Id))
                    {
                        throw new InvalidOperationException(payResult == null ? "Transaction Not Found" : payResult.Notes);
                    }

                    order_ = orderPayService.SetOrderLists(orderLists);
                });

                // OperatorName is filled only when the operator exists in Users.
                var operates = MySqlORM.DB.Select<Users>().Where(u => u.Id == order_.OperatorId).ToOne();
                if (operates != null) order_.OperatorName = operates.Name;

                #region OrderLists
                // Only transactions with Status 1 and TransType 1 for this order count toward the
                // totals below, with their Terminal loaded.
                var transactions = MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == order_.Id)
                .Where(t => t.Status == 1)
                .Where(t => t.TransType == 1)
                .Include(t => t.Terminal)
                .ToList();

                #region AdjustFee
                // The adjust fee is recalculated from those transactions and saved before the
                // totals are derived.
                AdjustFee = orderPayService.GetAdjustFees(defOrder, transactions, defOrder.Order);
                MySqlORM.DB.Update<OrderLists>(order_.Id).Set(o => o.AdjustFee == AdjustFee).ExecuteAffrows();
                #endregion

                decimal total = defOrder.Order.Total;

                // CDP and SDP add only positive values. For example, total 100, paid 60 and CDP 2
                // give 100 - (60 - 2) = 42 left.
                decimal CDP = transactions.Where(t => t.CDP > 0.00M).Sum(p => p.CDP);
                decimal SDP = transactions.Where(t => t.SDP > 0.00M).Sum(p => p.SDP);
                decimal paid = transactions.Sum(p => p.ApproveAmount);

                total -= (paid - CDP);

                defOrder.Order.Transactions = transactions;
                defOrder.Order.AdjustFee = AdjustFee;
                defOrder.Order.TotalPaid = paid;
                // Unlike CDP above, these sums include zero and negative values, so CDP amounts 2
                // and -1 give CDP 2 but TotalCDP 1.
                defOrder.Order.TotalCDP = transactions.Sum(o => o.CDP);
                defOrder.Order.SDP = transactions.Sum(o => o.SDP);
                defOrder.Order.EbtPaid = transactions.Where(t => t.TenderType == (int)GeneralEnum.PaymentType.EBT).Sum(p => p.ApproveAmount);
                if (defOrder.Order.Items != null)
                {
                    // EBT item and tax totals are computed only when the cached order has items.
                    defOrder.Order.EbtItemTotal = defOrder.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Total);
                    defOrder.Order.EbtTaxTotal = defOrder.Order.Items.Where(i => i.IsEbt == 1).Sum(o => o.Tax);
                }

                MySqlORM.DB.Update<OrderLists>().Set(o => o.CDP, CDP).Set(o => o.SDP, SDP).Where(o => o.Id == order_.Id).ExecuteAffrows();

                defOrder.Order.CDP = CDP;
                #endregion

                #region 把订单状态改成完成
                Task? task = null;

                // When the transactions leave the order Finished, SetOrderSuccess runs in the
                // background and is awaited just before returning.
                if (this.orderPayService.ValifyOrderStatus(defOrder, transactions) == (int)OrderEnum.Status.Finished)
                {
                    task = Task.Run(() => orderPayService.SetOrderSuccess(defOrder));
                }


                // Kitchen printing and the email receipt are not awaited, so their exceptions
                // never reach the catch below.
                Task.Run(() => new PrinterService(StationId).PrintKitchen(defOrder));

                Task.Run(() => new PrinterService(StationId).EmailReceipt(defOrder));

                OrderService orderService = new OrderService();
                // Loyalty processing runs synchronously, so its exceptions produce the 402 error
                // response.
                orderService.LoyaltyRefund(defOrder);

                #endregion

                #region 如果支付的是GiftCard，则修改card的积分情况
                // Gift card credits change only for gift card orders whose cached status is
                // Finished.
                if (defOrder.Order.OrderType == (int)GeneralEnum.OrderType.GIFTCARD && defOrder.Order.Status == (int)OrderEnum.Status.Finished)
                {
                    if (defOrder.Order.GiftCards != null && defOrder.Order.GiftCards.Any())
                    {
                        foreach (var card in defOrder.Order.GiftCards)
                        {
                            var cardInfo = MySqlORM.DB.Select<GiftcardLists>().Where(c => c.Id == card.CardId).ToOne();
                            // A missing card stops the loop with an error response, but cards
                            // handled earlier keep their updates.
                            if (cardInfo == null) throw new InvalidDataException("Card Not Found");
                            GiftCardTransactions? giftCardLogs = new GiftCardTransactions();

                            giftCardLogs.Type = (sbyte)GiftcardEnum.GiftcardLogsType.RELOAD;
                            giftCardLogs.OrderId = order_.Id;
                            giftCardLogs.CardId = card.CardId;
                            giftCardLogs.CardNumber = card.CardNumber;
                            giftCardLogs.Sales = card.Sales;
                            giftCardLogs.Transaction = card.Transaction;
                            // New balance is the stored credits plus this card's transaction
                            // amount; 50 + 20 gives 70, which is then written back as Credits.
                            giftCardLogs.Balance = cardInfo.Credits + card.Transaction;
                            giftCardLogs.Status = (sbyte)GiftcardEnum.GiftcardLogsStatus.FINISHED;
                            var save = MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(giftCardLogs);
                            MySqlORM.DB.Update<GiftcardLists>()
                            .Set(g => g.Credits == giftCardLogs.Balance)
                            .Where(g => g.Id == card.CardId).ExecuteAffrows();

                            // Each loop pass overwrites this field, so only the last card's log is
                            // returned.
                            defOrder.GiftCardTransaction = giftCardLogs;
                        }
                    }
                    
                }

                if (defOrder.Order.OrderType == (int)GeneralEnum.OrderType.HOUSE_ACCOUNT)
                {
                    if (defOrder.Order.Status == (int)OrderEnum.Status.Finished)
                    {
                        // Adds the payment amount to the credits of the house account member
                        // identified by DefinitionId.
                        MySqlORM.DB.Update<HouseAccountMember>((object)orderTransaction.DefinitionId).Set(u => u.Credits + orderTransaction.Amount).ExecuteAffrows();
                    }
                }

                #endregion

                if (task != null)
                {
                    // Waiting here makes SetOrderSuccess finish, or its exception surface, before
                    // the response is built.
                    task.Wait();

                    Task.FromResult(task);
                }
            }
            catch (Exception e)
            {
                // Errors return code 402 together with the cached order as loaded or changed so
                // far.
                return ResponseBuilder.WithRouter(Router).WithCode(402).WithData(defOrder).Error(e.Message);
            }
            #endregion

            string response = ResponseBuilder.WithRouter(Router).Success(defOrder);
            return response;
        }

        /// <summary>
        /// Runs a payment straight from the payload, with no Redis order, order row or total
        /// updates.
        /// </summary>
        public string RefundForce()
        {
            string id = string.Empty;
            OrderModel orderData = new OrderModel();
            TransactionModel orderTransaction = SerializeData.DeserializeObject<TransactionModel>(Data);

            orderTransaction.OperatorId = this.UserId;
            orderTransaction.ShiftId = this.ShiftId;
            orderTransaction.Amount = Math.Abs(orderTransaction.Amount);
            // Without a reference number, a 14-digit local timestamp in yyyyMMddHHmmss form is
            // used.
            if(orderTransaction.EcrRefNum == null) orderTransaction.EcrRefNum = DateTime.Now.ToString("yyyyMMddHHmmss");
            var station = MySqlORM.DB.Select<SettingStations>().Where(t => t.Id == orderTransaction.StationId).ToOne();
            if (station == null)
            {
                return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
            }

            if (!string.IsNullOrEmpty(station.Terminal))
            {
                var terml = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
                orderTransaction.Terminal = terml;
                orderTransaction.IsStandAlone = terml.IsStandAlone;
            }

            // The tender name starts as the TenderType enum name, gains the virtual payment name
            // in parentheses when one is found, and is fully replaced by the terminal tender name
            // when TerminalTenderType is set and not -1.
            orderTransaction.TenderName = $"{((TransactionEnum.TenderType)orderTransaction.TenderType).ToString()}";
            if (!string.IsNullOrEmpty(orderTransaction.TenderTypeExtend))
            {
                var virtualPayment = MySqlORM.DB.Select<SettingVirtualPayments>().Where(t => t.Id == orderTransaction.TenderTypeExtend.ToString()).ToOne();
                if (virtualPayment != null)
                    orderTransaction.TenderName = $"{orderTransaction.TenderName} ({virtualPayment.Name})";
            }

            if (orderTransaction.TerminalTenderType != null && orderTransaction.TerminalTenderType != -1){                
                orderTransaction.TenderName = $"{((TransactionEnum.TerminalTenderTypeName)orderTransaction.TerminalTenderType).ToString()}";
            }

            try
            {
                OrderPayResponseModel orderPayResponseModel = new OrderPayResponseModel();

                if (orderTransaction.Amount < 0)
                {
                    throw new InvalidOperationException("Payment Amount Cannot Be Negative");
                }

                #region 没有选择款台功能，直接根据传来的信息执行支付功能

                TransactionService service = new TransactionService(orderTransaction);
                // id is never assigned in this method, so the service always gets an empty
                // OrderId.
                service.OrderId = id;
                Transactions orderTranscation = service.Execute();

                if (orderTranscation == null || (orderTranscation.Id == null || string.IsNullOrEmpty(orderTranscation.Id)))
                {
                    throw new InvalidOperationException(orderTranscation == null ? "Transaction Not Found" : orderTranscation.Notes);
                }

                orderData.OrderTransaction = orderTranscation;

                #endregion

                return ResponseBuilder.WithRouter(Router).Success(orderData);
            }
            catch (Exception e)
            {
                // Failures return code 402 with orderData, which holds no transaction when Execute
                // failed.
                return ResponseBuilder.WithRouter(Router).WithCode(402).WithData(orderData).Error(e.Message);
            }
        }
    }
}
