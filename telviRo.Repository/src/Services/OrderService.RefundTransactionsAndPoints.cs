/*
 * Turns the transactions submitted with a refund into refund records, and reverses or deducts
 * loyalty points. HandlerRefundTransactions looks up the order's station and that station's
 * terminal, then handles each transaction by refund type and tender. Card, debit and loyalty-point
 * tenders refunded to the original payment are either recorded locally for a stand-alone terminal,
 * or announced over the websocket and run through TransactionService. Cash is recorded locally,
 * and a refund to credit is recorded and then added to a loyalty customer's credits or issued as a
 * new order credit. The last record written reaches the caller through the orderTransactions ref
 * parameter. HandlerPoints voids the points log tied to the order transaction and takes its points
 * back from the customer, while DeductPoints saves a points log and subtracts the given points.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SnowflakeID;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using telviRo.Common;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.ShareData;
using static telviRo.Common.DB.MySqlORM;
using static telviRo.Common.Enum.TransactionEnum;

namespace telviRo.Repository.Services
{
    /// <summary>
    /// 订单处理
    /// </summary>
    public partial class OrderService
    {
        #region Refund
        /// <summary>
        /// 订单退款处理交易
        /// </summary>
        /// <param name="orderModel"></param>
        private void HandlerRefundTransactions(RefundItemModel orderModel, ref Transactions orderTransactions, ref bool HasPaymentError)
        {
            //1
            //如果没上传交易则报错
            if (orderModel.Transactions == null)
                throw new InvalidOperationException("Transaction Not Found");

            //2
            //如果没上传退款方式，则默认退回原交易
            if (orderModel.RefundType == null)
                orderModel.RefundType = (sbyte)OrderRefundType.OriginalPayment;

            //3
            //查询Transactions绑定的站点信息
            var station = DB.Select<SettingStations>(orderModel.StationId).ToOne();

            //3
            //查询站点信息绑定的DeviceTerminals设备信息
            var terminal = DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
			
            // An empty list writes nothing, so orderTransactions and HasPaymentError keep whatever
            // values the caller passed in.
            if (orderModel.Transactions != null && orderModel.Transactions.Count > 0)
            {
                // The loop runs over the copy made by ToList, in submitted order. The refund-type
                // branches below exclude one another, so each transaction writes at most one
                // refund record. An original-payment refund with a tender other than card, debit,
                // loyalty points or cash writes none.
                foreach (var transaction in orderModel.Transactions.ToList())
                {
                    //修改当前交易为退款交易
                    transaction.TransactionType = (short)TransactionType.Refund;
                    // The default tender name is the TenderType enum member's name. A value that
                    // is not a defined member becomes its number as text.
                    transaction.TenderName=((TransactionEnum.TenderType)transaction.TenderType).ToString();
                    // Only credit card, debit card and loyalty-point tenders take the terminal
                    // path when refunding to the original payment.
                    if (orderModel.RefundType == (sbyte)OrderRefundType.OriginalPayment && (transaction.TenderType == (short)TransactionEnum.TenderType.CreditCard || transaction.TenderType == (short)TransactionEnum.TenderType.DebitCard || transaction.TenderType == (short)TransactionEnum.TenderType.LoyaltyPoints))
                    {
                        // A specific terminal tender type (anything but Auto) replaces the generic
                        // tender name with the terminal tender's name.
                        if (transaction.TerminalTenderType!=null && transaction.TerminalTenderType != (short)TransactionEnum.TerminalTenderType.Auto)
                            transaction.TenderName = ((TransactionEnum.TerminalTenderTypeName)transaction.TerminalTenderType!).ToString();

                        // Every transaction is given the terminal of the order's station, not a
                        // terminal stored with the transaction itself.
                        transaction.Terminal = terminal;
                        // On a stand-alone terminal nothing is sent to a device. The refund is
                        // saved directly with EntryMode "StandAlone", TerminalId "-1", and
                        // TransRefId pointing back to the original transaction.
                        if (transaction.Terminal?.IsStandAlone == 1)
                        {
                            //退款处理
                            var addTransaction = new Transactions()
                            {
                                OrderId = transaction.OrderId,
                                TransactionType = transaction.TransactionType,
                                Amount = transaction.Amount,
                                ApproveAmount = transaction.Amount,
                                Change = transaction.Change,
                                TenderType = transaction.TenderType,
                                TenderName = transaction.TenderName,
                                TransType = (sbyte)TransactionType.Refund,
                                OperatorId = transaction.OperatorId,
                                StationId = transaction.StationId,
                                BatchId = string.Empty,
                                CDP = transaction.CDP,
                                TerminalId = "-1",
                                TransRefId = transaction.Id,
                                Status = 1,
                                ShiftId = orderModel.ShiftId,
                                DefinitionId = transaction.DefinitionId,
                                EntryMode="StandAlone"
                            };
                            // Each saved record overwrites orderTransactions, so with several
                            // transactions the caller receives only the last one.
                            orderTransactions = DB.GetRepository<Transactions>().InsertOrUpdate(addTransaction);

                        }
                        else
                        {
                            //退款处理
                            var transactionModel = new TransactionModel();
                            transactionModel.OperatorId = orderModel.OperatorId;
                            // When the station has no terminal, this block is skipped and no
                            // refund record is produced for this transaction.
                            if (transaction.Terminal != null)
                            {
                                transactionModel.Id = transaction.Id;
                                transactionModel.Terminal = terminal;
                                transactionModel.TransactionType = transaction.TransactionType;
                                transactionModel.OrderId = orderModel.OrderId;
                                // The terminal refund is for the approved amount, while the local
                                // paths record the transaction's Amount.
                                transactionModel.Amount = transaction.ApproveAmount;
                                transactionModel.TenderType = transaction.TenderType;
                                transactionModel.TenderName = transaction.TenderName;
                                transactionModel.TransType = (sbyte)TransactionType.Refund;
                                // The original and ECR reference numbers are passed on so the
                                // terminal refund can refer to the original sale.
                                transactionModel.OrigRefNum = transaction.OrigRefNum;
                                transactionModel.EcrRefNum = transaction.EcrRefNum;
                                transactionModel.EbtType = transaction.EbtType;
                                if (transaction.TerminalTenderType != null)
                                    transactionModel.TerminalTenderType = (sbyte)transaction.TerminalTenderType;
                                transactionModel.Status = 1;
                                transactionModel.ShiftId = orderModel.ShiftId;
                                transactionModel.DefinitionId = transaction.DefinitionId;
                                transactionModel.StationId = transaction.StationId;


                                var req = new RequestModel();
                                req.Body = transaction;
                                // A new ResponseBuilder replaces the shared field and is scoped to
                                // the order's station. The "TerminalRefund" message with
                                // transactionModel is pushed over the websocket before the refund
                                // is executed.
                                ResponseBuilder = new ResponseBuilder();
                                ResponseBuilder.SetStation(orderModel.StationId);
                                var resMsgCredit = ResponseBuilder.WithRouter("TerminalRefund").Success(transactionModel, "", ReplyEnum.Success);
                                SendWSMessage(resMsgCredit);
                                var t = new TransactionService(transactionModel);
                                t.OrderId = orderModel.OrderId;
                                // TransactionService carries out the refund for transactionModel.
                                // Its result is the saved refund transaction.
                                var res = t.Execute(null);
                                // A null result or an empty Id counts as a failed refund. Because
                                // HasPaymentError is a ref parameter, the caller sees it set to
                                // true even though the method then throws. The terminal's notes
                                // also go into orderModel with code 402.
                                if (res == null || string.IsNullOrEmpty(res.Id)) //增加判断RES为NULL的条件
                                {
                                    HasPaymentError = true;
                                    orderModel.Message = res?.Notes;
                                    orderModel.Code = 402;
                                    throw new InvalidOperationException(res?.Notes);

                                }
                                orderTransactions = res;
                            }
                        }
                    }

                    // Cash refunds to the original payment never contact a terminal. They are
                    // saved directly, like the stand-alone case but without an EntryMode.
                    if (orderModel.RefundType == (int)OrderRefundType.OriginalPayment && transaction.TenderType == (short)TransactionEnum.TenderType.Cash)
                    {
                        var addTransaction = new Transactions()
                        {
                            OrderId = transaction.OrderId,
                            TransactionType = transaction.TransactionType,
                            Amount = transaction.Amount,
                            ApproveAmount = transaction.Amount,
                            Change = transaction.Change,
                            TenderType = transaction.TenderType,
                            TenderName = transaction.TenderName,
                            TransType = (sbyte)TransactionType.Refund,
                            OperatorId = transaction.OperatorId,
                            StationId = transaction.StationId,
                            BatchId = string.Empty,
                            CDP = transaction.CDP,
                            TerminalId = "-1",
                            TransRefId = transaction.Id,
                            Status = 1,
                            ShiftId = orderModel.ShiftId,
                            DefinitionId = transaction.DefinitionId
                        };

                        orderTransactions = DB.GetRepository<Transactions>().InsertOrUpdate(addTransaction);
                    }

                    // A refund to credit applies to every tender type. A refund record is saved
                    // first, and its amount is then credited either to a loyalty customer or to a
                    // new order credit.
                    if (orderModel.RefundType == (sbyte)OrderRefundType.ToCredit)
                    {
                        // Holds the resulting balance. Only the order-credit branch uses it, for
                        // the print data.
                        var houseAccountsBlance = 0.0M;
                        var addTransaction = new Transactions()
                        {
                            OrderId = transaction.OrderId,
                            TransactionType = transaction.TransactionType,
                            Amount = transaction.Amount,
                            ApproveAmount = transaction.Amount,
                            Change = transaction.Change,
                            TenderType = transaction.TenderType,
                            TenderName = transaction.TenderName,
                            TransType = (sbyte)TransactionType.Refund,
                            OperatorId = transaction.OperatorId,
                            StationId = transaction.StationId,
                            BatchId = string.Empty,
                            CDP = transaction.CDP,
                            TerminalId = "-1",
                            TransRefId = transaction.Id,
                            Status = 1,
                            ShiftId = orderModel.ShiftId,
                            DefinitionId = transaction.DefinitionId
                        };
                        orderTransactions = DB.GetRepository<Transactions>().InsertOrUpdate(addTransaction);

                        // A DefinitionId here is treated as the loyalty customer's id, choosing
                        // between customer credits and a new order credit.
                        if (transaction.DefinitionId != null)
                        {
                            //修改退款到店内账户，修改VIP账户余额
                            var accountLog = DB.Select<LoyaltyCustomers>().Where(t => t.Id == transaction.DefinitionId).ToOne();
                            if (accountLog == null)
                            {
                                // The refund record saved above is already written when this
                                // exception is thrown.
                                throw new InvalidDataException("Customer Not Found");
                            }
                            // The absolute value is added, so a refund amount of -25.00 raises the
                            // customer's credits by 25.00.
                            DB.Update<LoyaltyCustomers>().Where(t => t.Id == transaction.DefinitionId)
                                .Set(g => g.Credits + Math.Abs(transaction.Amount))
                                .ExecuteAffrows();

                            //记录退回log
                            var creditLog = new LoyaltyCreditsLogs();
                            creditLog.TransId = transaction.Id;
                            creditLog.OrderId = transaction.OrderId;
                            creditLog.CustomerId = accountLog.Id;
                            // The log records the absolute approved amount, while the balance
                            // change above used Amount.
                            creditLog.Credits = Math.Abs(transaction.ApproveAmount);
                            creditLog.Type = (sbyte)LogType.AccMgmtType.Refund; //修改退款类型
                            creditLog.Notes = transaction.Notes;
                            creditLog.Status = (sbyte)StatusType.Settled;
                            DB.GetRepository<LoyaltyCreditsLogs>().InsertOrUpdate(creditLog);
                            // The balance is read again after the update so it reflects the credit
                            // just added.
                            houseAccountsBlance = DB.Select<LoyaltyCustomers>().Where(t => t.Id == transaction.DefinitionId).ToOne().Credits;
                        }

                        else
                        {
                            //修改退款到店内账户，修改order credit 余额
                            OrderCredits orderCredit = null;

                            // The credit code comes from the Snowflake generator for this machine.
                            // It is padded with a leading zero to an even length, so a
                            // 19-character code becomes 20 characters.
                            var guidstr = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
                            if (guidstr.Length % 2 != 0)
                                guidstr = "0" + guidstr;

                            // orderCredit starts as null, so a new record is built: inactive, not
                            // tied to any order, and owned by the refunding operator.
                            if (orderCredit == null)
                            {
                                orderCredit = new OrderCredits()
                                {
                                    GUID = guidstr,
                                    OrderId = string.Empty,
                                    Status = (sbyte)OrderCreditsService.Status.Inactive,
                                    OperatorId = orderModel.OperatorId
                                };
                            }
                            // Links the credit to the refund record saved just above through its
                            // Id.
                            orderCredit.TransId = orderTransactions.Id;
                            // Balance and Credit both start at the absolute refund amount, so
                            // -40.00 gives a credit of 40.00 with 40.00 left to spend.
                            orderCredit.Balance = Math.Abs(transaction.Amount);  //余额
                            orderCredit.Credit = Math.Abs(transaction.Amount);
                            var save = DB.GetRepository<OrderCredits>().InsertOrUpdate(orderCredit);

                            //余额
                            houseAccountsBlance = save.Balance;
                            // The returned balance and the credit's GUID are handed back on
                            // orderModel so the caller can print the credit slip with its barcode.
                            orderModel.OrderCreditPrintData = new OrderCreditPrintDataModel() //打印
                            {
                                OrderCreditBalance = houseAccountsBlance,
                                OrderCreditBarcode = orderCredit.GUID,
                            };
                        }

                    }

                    var transr = new OrderModel();
                    transr.OrderTransaction = transaction;
                }
            }
        }
        #endregion Refund

        #region RecallorderCancel
        /// <summary>
        /// 订单还原处理交易
        /// </summary>
        /// <param name="orderModel"></param>
        private void HandlerPoints(OrderModel orderModel)
        {
            //分销 还原退出点数
            if (orderModel.Order.CustomerId != null)
            {
                // Points are reversed only for orders with a customer. The first points log tied
                // to the order transaction's Id decides how many points are taken back.
                var log = DB.Select<LoyaltyPointsLogs>().Where(t => t.TransId == orderModel.OrderTransaction.Id).ToOne();
                // Without a matching log, nothing is changed.
                if (log != null)
                {
                    //修改原记录状态为作废
                    DB.Update<LoyaltyPointsLogs>()
                        .Set(t => t.TransId == orderModel.OrderTransaction.Id)
                        .Set(l => l.Status == (sbyte)StatusType.Voided)
                        .Where(c => c.Id == log.Id)
                        .ExecuteAffrows();
                    //修改会员剩余点数
                    DB.Update<LoyaltyCustomers>()
                        .Set(c => c.SalesPoints == c.SalesPoints - log.Point)
                        .Set(c => c.Points == c.Points - log.Point)
                        .Where(c => c.Id == orderModel.Order.CustomerId)
                        .ExecuteAffrows();
                }
            }
        }

        /// <summary>
        /// 保存点数记录并扣减会员点数
        /// </summary>
        /// <param name="loyaltyPointsLog"></param>
        /// <param name="points"></param>
        private void DeductPoints(LoyaltyPointsLogs loyaltyPointsLog, decimal points)
        {
            // The log is saved before the customer row is updated. The same points value is then
            // subtracted from both SalesPoints and Points for the log's customer.
            DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);
            //修改会员剩余点数
            DB.Update<LoyaltyCustomers>()
                .Set(c => c.SalesPoints == c.SalesPoints - points)
                .Set(c => c.Points == c.Points - points)
                .Where(c => c.Id == loyaltyPointsLog.CustomerId)
                .ExecuteAffrows();
        }
        #endregion RecallorderCancel
    }
}
