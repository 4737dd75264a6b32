/*
 * Records a refund against an existing order and returns that order for the receipt. It marks the
 * order as refunded, saves a refund summary that goes back through the ref argument, then walks
 * the refund's transactions. Under refund type 1, card, cash, gift card, loyalty and
 * loyalty-credit tenders are each refunded in kind; under refund type 2, every tender becomes
 * store credit, either on a loyalty customer or as a new barcoded credit. Each refund row points
 * to the summary through RefId and to the original payment through TransRefId. The
 * orderTransactions field carries the most recently saved refund row forward, and each transaction
 * ends with a LoyaltyRefund call unless a loyalty branch skips ahead.
 */
using FreeSql;
using SnowflakeID;
using System;
using System.IO;
using System.Linq;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.ShareData;
using static telviRo.Common.Enum.TransactionEnum;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
        /// <summary>
        /// Holds the refund transaction saved or returned most recently in the loop; the
        /// store-credit branch reads its Id right after saving, so the credit log and the order
        /// credit link to the refund row of the same iteration.
        /// </summary>
        private Transactions orderTransactions;
        /// <summary>
        /// Set to true only when a card refund sent through the terminal gets no usable transaction
        /// Id back, just before the exception is thrown, so a caller can tell a payment failure
        /// from other errors.
        /// </summary>
        private bool HasPaymentError { get; set; }

        /// <summary>
        /// 处理订单退款
        /// </summary>
        /// <param name="orderModel"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public OrderLists GetOrderDetailForReceipt(telviRo.Model.RefundItemModel orderModel, ref OrderItemRefundSummary refundSummary)
        {

            // Loads the order named by the refund; the method works only on an existing order and
            // throws InvalidOperationException when none matches.
            OrderLists order = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == orderModel.OrderId).ToOne();

            if (order == null)
                throw new InvalidOperationException("Order Not Found");

            // The refund flag is written to the database at once, so it and the summary saved
            // below are already stored if a later check or payment step throws.
            order.HasRefund = 1;

            MySqlORM.DB.Update<OrderLists>().SetSource(order).ExecuteAffrows();

            // A new summary replaces whatever the caller passed in; the copy returned from
            // InsertOrUpdate is what goes back through the ref argument, and its Id becomes the
            // RefId of every refund transaction created in the loop.
            refundSummary = new OrderItemRefundSummary();
            refundSummary.Id = orderModel.Id;
            refundSummary.OrderId = orderModel.OrderId;
            // Quantity counts refunded item lines, not their unit quantities: three item lines of
            // any quantity give 3.
            refundSummary.Quantity = orderModel.Items.Count;
            refundSummary.Amount = orderModel.Total;
            refundSummary.OperatorId = orderModel.OperatorId;
            refundSummary.Notes = orderModel.Notes;
            refundSummary.StationId = orderModel.StationId;
            refundSummary.ShiftId = orderModel.ShiftId;
            // Copied before the default below, so a null refund type is stored as null in the
            // summary even though the loop treats it as type 1.
            refundSummary.RefundType = orderModel.RefundType;
            refundSummary.AdjustFee = orderModel.Adjust;
            refundSummary = MySqlORM.DB.GetRepository<OrderItemRefundSummary>().InsertOrUpdate(refundSummary);
            refundSummary.CreatedAt = DateTime.Now;

            // A refund without a transaction list stops here with InvalidOperationException, after
            // the order flag and summary were saved.
            if (orderModel.Transactions == null)
                throw new InvalidOperationException("Transaction Not Found");

            // A missing refund type falls back to 1, the refund-in-kind path; type 2 sends every
            // tender to store credit, and any other value skips every branch and reaches only the
            // LoyaltyRefund call at the end of the loop.
            if (orderModel.RefundType == null)
                orderModel.RefundType = (sbyte)1;
            var station = MySqlORM.DB.Select<SettingStations>(orderModel.StationId).ToOne();

            // The terminal is found through the station's Terminal setting and is shared by all
            // card tenders in this refund; when no terminal matches, card tenders get no refund
            // row at all, because neither card branch below runs.
            var terminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();

            foreach (var transaction in orderModel.Transactions)
            {
                // The display name defaults to the name of the TenderType enum member; card
                // tenders may replace it below.
                transaction.TenderName = ((TransactionEnum.TenderType)transaction.TenderType).ToString();

                // Visa, Master and Amex share one path; the terminal's IsStandAlone setting
                // decides whether the refund is recorded locally or sent to the payment terminal.
                if (orderModel.RefundType == 1 && (transaction.TenderType == (int)TransactionEnum.TenderType.Visa
                       || transaction.TenderType == (int)TransactionEnum.TenderType.Master
                       || transaction.TenderType == (int)TransactionEnum.TenderType.Amex))
                {

                    // A TerminalTenderType of null or -1 keeps the TenderType name; any other
                    // value names the tender after the terminal's own type.
                    if (transaction.TerminalTenderType != null && transaction.TerminalTenderType != -1)
                    {
                        transaction.TenderName = ((TransactionEnum.TerminalTenderTypeName)transaction.TerminalTenderType).ToString();
                    }
                    transaction.Terminal = terminal;
                    // For a stand-alone terminal no device call is made: the refund is written
                    // directly as a local row with EntryMode StandAlone, with both Amount and
                    // ApproveAmount taken from the original Amount.
                    if (transaction.Terminal?.IsStandAlone == 1)
                    {
                        Transactions orderTransaction1 = new Transactions();
                        orderTransaction1.OrderId = transaction.OrderId;
                        orderTransaction1.Amount = transaction.Amount;
                        orderTransaction1.ApproveAmount = transaction.Amount;
                        orderTransaction1.Change = transaction.Change;
                        orderTransaction1.TenderType = transaction.TenderType;
                        orderTransaction1.TenderName = transaction.TenderName;
                        // TransType 2 is set on every refund row this method creates, and
                        // TerminalId "-1" on every row not produced by the terminal.
                        orderTransaction1.TransType = 2;
                        orderTransaction1.OperatorId = transaction.OperatorId;
                        orderTransaction1.StationId = transaction.StationId;
                        orderTransaction1.BatchId = string.Empty;
                        // TransRefId points back to the paid transaction being refunded, while
                        // RefId ties the row to the saved refund summary.
                        orderTransaction1.TransRefId = transaction.Id;
                        orderTransaction1.OrderId = transaction.OrderId;
                        orderTransaction1.RefId = refundSummary.Id;
                        orderTransaction1.CDP = transaction.CDP;
                        orderTransaction1.TerminalId = "-1";
                        orderTransaction1.TransRefId = transaction.Id;
                        orderTransaction1.Status = 1;
                        orderTransaction1.ShiftId = orderModel.ShiftId;
                        orderTransaction1.DefinitionId = transaction.DefinitionId;
                        orderTransaction1.EntryMode = "StandAlone";
                        orderTransactions = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction1);
                    }
                    else
                    {
                        // With an attached terminal the refund goes through TransactionService,
                        // which receives the original transaction's Id, reference numbers and
                        // approved amount rather than its Amount.
                        telviRo.Model.TransactionModel orderTransaction = new TransactionModel();
                        orderTransaction.OperatorId = orderModel.OperatorId;
                        if (transaction.Terminal != null)
                        {
                            orderTransaction.Id = transaction.Id;
                            orderTransaction.Terminal = terminal;
                            orderTransaction.OrderId = orderModel.OrderId;
                            orderTransaction.Amount = transaction.ApproveAmount;
                            orderTransaction.TenderType = transaction.TenderType;
                            orderTransaction.TenderName = transaction.TenderName;
                            orderTransaction.TransType = 2;
                            orderTransaction.OrigRefNum = transaction.OrigRefNum;
                            orderTransaction.EcrRefNum = transaction.EcrRefNum;
                            orderTransaction.RefId = refundSummary.Id;
                            orderTransaction.EbtType = transaction.EbtType;
                            orderTransaction.TerminalTenderType = (sbyte)transaction.TerminalTenderType;
                            orderTransaction.Status = (sbyte)1;
                            orderTransaction.ShiftId = orderModel.ShiftId;
                            orderTransaction.DefinitionId = transaction.DefinitionId;
                            orderTransaction.StationId = transaction.StationId;

                            telviRo.Model.RequestModel request = new RequestModel()
                            {
                                Body = transaction
                            };

                            // A fresh ResponseBuilder is set up for the refund's station before
                            // each terminal call.
                            ResponseBuilder = new ResponseBuilder();
                            ResponseBuilder.SetStation(orderModel.StationId);


                            // The service is built from the refund model, and the OrderId set on
                            // it ties the terminal refund to this order.
                            TransactionService transactionService = new TransactionService(orderTransaction);

                            transactionService.OrderId = orderModel.OrderId;

                            // A response counts as successful only when it carries a non-empty Id;
                            // that response then becomes orderTransactions.
                            var response = transactionService.Execute(null);


                            // On failure the order model receives the response notes as its
                            // message and code 402, and the exception ends the whole refund, so
                            // transactions later in the list are not processed.
                            if (response == null || response.Id == null || String.IsNullOrEmpty(response.Id))
                            {
                                this.HasPaymentError = true;
                                orderModel.Message = response?.Notes;
                                orderModel.Code = 402;

                                throw new InvalidOperationException(response?.Notes);
                            }
                            orderTransactions = response;
                        }
                    }
                }

                // Cash, gift card, loyalty and loyalty-credit refunds under type 1 each write a
                // local refund row with the same fields as the stand-alone card row, apart from
                // EntryMode.
                if (orderModel.RefundType == 1 && transaction.TenderType == (int)TransactionEnum.TenderType.Cash)
                {
                    Transactions orderTransaction1 = new Transactions();
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.Amount = transaction.Amount;
                    orderTransaction1.ApproveAmount = transaction.Amount;
                    orderTransaction1.Change = transaction.Change;
                    orderTransaction1.TenderType = transaction.TenderType;
                    orderTransaction1.TenderName = transaction.TenderName;
                    orderTransaction1.TransType = 2;
                    orderTransaction1.OperatorId = transaction.OperatorId;
                    orderTransaction1.StationId = transaction.StationId;
                    orderTransaction1.BatchId = string.Empty;
                    // This first assignment is overwritten a few lines down, so the stored
                    // TransRefId is the original transaction's Id.
                    orderTransaction1.TransRefId = transaction.TransRefId;
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.RefId = refundSummary.Id;
                    orderTransaction1.CDP = transaction.CDP;
                    orderTransaction1.TerminalId = "-1";
                    orderTransaction1.TransRefId = transaction.Id;
                    orderTransaction1.Status = 1;
                    orderTransaction1.ShiftId = orderModel.ShiftId;
                    orderTransaction1.DefinitionId = transaction.DefinitionId;
                    orderTransactions = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction1);

                }

                // Gift card refunds save the refund row first, then return the approved amount to
                // the card named by DefinitionId.
                if (orderModel.RefundType == 1 && transaction.TenderType == (int)TransactionEnum.TenderType.GiftCard)
                {
                    Transactions orderTransaction1 = new Transactions();
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.Amount = transaction.Amount;
                    orderTransaction1.ApproveAmount = transaction.Amount;
                    orderTransaction1.Change = transaction.Change;
                    orderTransaction1.TenderType = transaction.TenderType;
                    orderTransaction1.TenderName = transaction.TenderName;
                    orderTransaction1.TransType = 2;
                    orderTransaction1.OperatorId = transaction.OperatorId;
                    orderTransaction1.StationId = transaction.StationId;
                    orderTransaction1.BatchId = string.Empty;
                    orderTransaction1.TransRefId = transaction.TransRefId;
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.CDP = transaction.CDP;
                    orderTransaction1.TerminalId = "-1";
                    orderTransaction1.TransRefId = transaction.Id;
                    orderTransaction1.RefId = refundSummary.Id;
                    orderTransaction1.Status = 1;
                    orderTransaction1.ShiftId = orderModel.ShiftId;
                    orderTransaction1.DefinitionId = transaction.DefinitionId;
                    orderTransactions = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction1);

                    // The card is read before its balance is raised, so the log balance below is
                    // computed from the old value plus the refund.
                    var giftCard = MySqlORM.DB.Select<GiftcardLists>().Where(g => g.Id == transaction.DefinitionId).ToOne();
                    // Adds the approved amount to the card's Credits in the database without
                    // reading the row back.
                    MySqlORM.DB.Update<GiftcardLists>()
                        .Where(g => g.Id == transaction.DefinitionId)
                        .Set(g => g.Credits + transaction.ApproveAmount)
                        .ExecuteAffrows();

                    GiftCardTransactions giftCardTransactions = new GiftCardTransactions();
                    giftCardTransactions.Type = 3;
                    giftCardTransactions.TransId = transaction.Id;
                    giftCardTransactions.OrderId = transaction.OrderId;
                    giftCardTransactions.CardId = transaction.DefinitionId;
                    giftCardTransactions.CardNumber = giftCard.CardNumber;
                    giftCardTransactions.Transaction = transaction.ApproveAmount;
                    // Example: a card holding 20.00 that is refunded 5.00 is logged with
                    // Transaction 5.00 and Balance 25.00.
                    giftCardTransactions.Balance = giftCard.Credits + transaction.ApproveAmount;
                    giftCardTransactions.Status = 1;
                    MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(giftCardTransactions);
                }

                // Loyalty point refunds save the refund row before looking up the customer and the
                // redeem log.
                if (orderModel.RefundType == 1 && transaction.TenderType == (int)TransactionEnum.TenderType.Loyalty)
                {

                    Transactions orderTransaction1 = new Transactions();
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.Amount = transaction.Amount;
                    orderTransaction1.ApproveAmount = transaction.Amount;
                    orderTransaction1.Change = transaction.Change;
                    orderTransaction1.TenderType = transaction.TenderType;
                    orderTransaction1.TenderName = transaction.TenderName;
                    orderTransaction1.TransType = 2;
                    orderTransaction1.OperatorId = transaction.OperatorId;
                    orderTransaction1.StationId = transaction.StationId;
                    orderTransaction1.BatchId = string.Empty;
                    orderTransaction1.TransRefId = transaction.TransRefId;
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.CDP = transaction.CDP;
                    orderTransaction1.TerminalId = "-1";
                    orderTransaction1.TransRefId = transaction.Id;
                    orderTransaction1.RefId = refundSummary.Id;
                    orderTransaction1.Status = 1;
                    orderTransaction1.ShiftId = orderModel.ShiftId;
                    orderTransaction1.DefinitionId = transaction.DefinitionId;
                    orderTransactions = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction1);


                    // Points are returned only when the customer exists and an active (Status 1)
                    // redeem log is tied to the original transaction; otherwise continue skips the
                    // rest of this iteration, including the LoyaltyRefund call at the end of the
                    // loop, though the refund row is already saved.
                    var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(g => g.Id == transaction.DefinitionId).ToOne();
                    var redeemLog = MySqlORM.DB.Select<LoyaltyRedeemLogs>().Where(p => p.TransId == transaction.Id).Where(p => p.Status == 1).ToOne();
                    if (customer == null || redeemLog == null)
                        continue;

                    // The points given back are those recorded in the redeem log, not derived from
                    // the refunded amount; the log written next records those points and the
                    // approved amount as Cost.
                    MySqlORM.DB.Update<LoyaltyCustomers>()
                    .Where(g => g.Id == transaction.DefinitionId)
                    .Set(g => g.Points + redeemLog.Point)
                    .ExecuteAffrows();

                    LoyaltyPointsLogs loyaltyLogs = new LoyaltyPointsLogs();
                    loyaltyLogs.Type = -1;
                    loyaltyLogs.TransId = transaction.Id;
                    loyaltyLogs.OrderId = transaction.OrderId;
                    loyaltyLogs.CustomerId = customer.Id;
                    loyaltyLogs.Point = redeemLog.Point;
                    loyaltyLogs.Cost = transaction.ApproveAmount;
                    loyaltyLogs.Notes = transaction.Notes;
                    loyaltyLogs.Status = 1;
                    MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyLogs);
                }


                if (orderModel.RefundType == 1 && transaction.TenderType == (int)TransactionEnum.TenderType.LoyaltyCredits)
                {

                    Transactions orderTransaction1 = new Transactions();
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.Amount = transaction.Amount;
                    orderTransaction1.ApproveAmount = transaction.Amount;
                    orderTransaction1.Change = transaction.Change;
                    orderTransaction1.TenderType = transaction.TenderType;
                    orderTransaction1.TenderName = transaction.TenderName;
                    orderTransaction1.TransType = 2;
                    orderTransaction1.OperatorId = transaction.OperatorId;
                    orderTransaction1.StationId = transaction.StationId;
                    orderTransaction1.BatchId = string.Empty;
                    orderTransaction1.TransRefId = transaction.TransRefId;
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.CDP = transaction.CDP;
                    orderTransaction1.TerminalId = "-1";
                    orderTransaction1.TransRefId = transaction.Id;
                    orderTransaction1.RefId = refundSummary.Id;
                    orderTransaction1.Status = 1;
                    orderTransaction1.ShiftId = orderModel.ShiftId;
                    orderTransaction1.DefinitionId = transaction.DefinitionId;
                    orderTransactions = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction1);

                    // Works like the points branch but with credit logs: if either the customer or
                    // an active credit log is missing, the loop moves to the next transaction
                    // without calling LoyaltyRefund.
                    var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(g => g.Id == transaction.DefinitionId).ToOne();
                    var redeemLog = MySqlORM.DB.Select<LoyaltyCreditsLogs>().Where(p => p.TransId == transaction.Id).Where(p => p.Status == 1).ToOne();
                    if (customer == null || redeemLog == null)
                        continue;

                    // Restores the credits recorded in the original credit log to the customer's
                    // Credits; the new log repeats that figure with Type 1.
                    MySqlORM.DB.Update<LoyaltyCustomers>()
                    .Where(g => g.Id == transaction.DefinitionId)
                    .Set(g => g.Credits + redeemLog.Credits)
                    .ExecuteAffrows();

                    LoyaltyCreditsLogs loyaltyLogs = new LoyaltyCreditsLogs();
                    loyaltyLogs.Type = 1;
                    loyaltyLogs.TransId = transaction.Id;
                    loyaltyLogs.OrderId = transaction.OrderId;
                    loyaltyLogs.CustomerId = customer.Id;
                    loyaltyLogs.Credits = redeemLog.Credits.Value;
                    loyaltyLogs.Notes = transaction.Notes;
                    loyaltyLogs.Status = 1;
                    MySqlORM.DB.GetRepository<LoyaltyCreditsLogs>().InsertOrUpdate(loyaltyLogs);
                }


                // Type 2 turns every tender, whatever its TenderType, into store credit: a refund
                // row is saved first, and its Id is then used by the credit records.
                if (orderModel.RefundType == 2)
                {
                    decimal creditAmount = 0;
                    Transactions orderTransaction1 = new Transactions();
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.Amount = transaction.Amount;
                    orderTransaction1.ApproveAmount = transaction.Amount;
                    orderTransaction1.Change = transaction.Change;
                    orderTransaction1.TenderType = transaction.TenderType;
                    orderTransaction1.TenderName = transaction.TenderName;
                    orderTransaction1.TransType = 2;
                    orderTransaction1.OperatorId = transaction.OperatorId;
                    orderTransaction1.StationId = transaction.StationId;
                    orderTransaction1.BatchId = string.Empty;
                    orderTransaction1.TransRefId = transaction.TransRefId;
                    orderTransaction1.OrderId = transaction.OrderId;
                    orderTransaction1.CDP = transaction.CDP;
                    orderTransaction1.TerminalId = "-1";
                    orderTransaction1.TransRefId = transaction.Id;
                    orderTransaction1.RefId = refundSummary.Id;
                    orderTransaction1.Status = 1;
                    orderTransaction1.ShiftId = orderModel.ShiftId;
                    orderTransaction1.DefinitionId = transaction.DefinitionId;
                    orderTransactions = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction1);

                    // A non-empty DefinitionId names a loyalty customer who receives the credit on
                    // their account; without one, a separate order credit is issued instead.
                    if (!string.IsNullOrEmpty(transaction.DefinitionId))
                    {
                        var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(g => g.Id == transaction.DefinitionId).ToOne();

                        // An unknown customer ends the refund with InvalidDataException, after the
                        // refund row above has already been saved.
                        if (customer == null)
                            throw new InvalidDataException("Customer Not Found");

                        // Math.Abs makes the sign of Amount irrelevant: an Amount of -12.50 or
                        // 12.50 adds 12.50 to the customer's credits either way.
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                       .Where(g => g.Id == transaction.DefinitionId)
                       .Set(g => g.Credits + Math.Abs(transaction.Amount))
                       .ExecuteAffrows();

                        LoyaltyCreditsLogs loyaltyLogs = new LoyaltyCreditsLogs();
                        loyaltyLogs.TransId = orderTransactions.Id;
                        loyaltyLogs.OrderId = transaction.OrderId;
                        loyaltyLogs.CustomerId = customer.Id;
                        // The log uses the absolute approved amount, while the balance update
                        // above used the absolute Amount.
                        loyaltyLogs.Credits = Math.Abs(transaction.ApproveAmount);
                        loyaltyLogs.Type = (sbyte)1;
                        loyaltyLogs.Notes = transaction.Notes;
                        loyaltyLogs.Status = 1;
                        MySqlORM.DB.GetRepository<LoyaltyCreditsLogs>().InsertOrUpdate(loyaltyLogs);

                        // The customer is read again so creditAmount holds the credits after the
                        // update.
                        customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(g => g.Id == transaction.DefinitionId).ToOne();
                        creditAmount = customer.Credits;
                    }
                    else
                    {
                        // The credit's code comes from the Snowflake generator with the shared
                        // machine Id and is later used as the printed barcode.
                        var creditGUID = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
                        // A code of odd length gets a leading zero, so the stored length is always
                        // even: a 17-character code becomes 18 characters.
                        if (creditGUID.Length % 2 != 0)
                            creditGUID = "0" + creditGUID;
                        // The new credit starts with Status 0 and is linked to the refund row
                        // saved just above and to the order.
                        OrderCredits orderCredits = new OrderCredits()
                        {
                            GUID = creditGUID,
                            TransId = orderTransactions.Id,
                            OrderId = order.Id,
                            Status = 0,
                            OperatorId = orderModel.OperatorId
                        };

                        // Balance and Credit both start at the absolute refund amount, for example
                        // 12.50 for an Amount of -12.50.
                        orderCredits.Balance = Math.Abs(transaction.Amount);
                        orderCredits.Credit = Math.Abs(transaction.Amount);
                        OrderCredits newCredits = MySqlORM.DB.GetRepository<OrderCredits>().InsertOrUpdate(orderCredits);

                        creditAmount = newCredits.Balance;

                        // The balance and barcode are placed on the incoming model so the caller
                        // can print the credit slip; with several such tenders, only the last
                        // one's data remains.
                        OrderCreditPrintDataModel orderCreditPrint = new OrderCreditPrintDataModel();
                        orderCreditPrint.OrderCreditBalance = creditAmount;
                        orderCreditPrint.OrderCreditBarcode = orderCredits.GUID;
                        orderModel.OrderCreditPrintData = orderCreditPrint;
                    }
                }
                // Every transaction that reaches this point, under any refund type, is passed to
                // LoyaltyRefund together with the order model's Order, after the loaded order's
                // CustomerId has been copied onto that Order.
                OrderModel loyaltyModel = new OrderModel();
                loyaltyModel.OrderTransaction = transaction;
                loyaltyModel.Order = orderModel.Order;
                loyaltyModel.Order.CustomerId = order.CustomerId;
                this.LoyaltyRefund(loyaltyModel);
            }

            // Returns the order as loaded, with HasRefund set to 1; the refund summary reaches the
            // caller through the ref argument.
            return order;
        }
    }
}
