/*
 * Records payments, voids, returns and tip adjustments for orders, and derives an order's payment
 * status from its saved transactions. Execute chooses a handler by tender type, and each handler
 * chooses again by TransType. Most handlers copy fields from the shared Transaction model into a
 * new Transactions entity and save it through MySqlORM.DB. Some also move gift card credits,
 * loyalty points or credits, house account balances or order credit balances, mostly inside
 * database transactions. Card tenders go through Terminal, which either saves a stand-alone record
 * or drives a payment device and stores its reply. ValifyOrderStatus and GetAdjustFees work from
 * an order and its transactions.
 */
using FreeSql;
using SnowflakeID;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Model.Terminal;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.ShareData;
using telviRo.Terminals;

namespace telviRo.Repository.Services
{
    public partial class TransactionService
    {
        /// <summary>
        /// Input model that every handler reads. The constructor sets it, or Execute sets it when
        /// it is still null, so a value set earlier is never replaced by Execute's argument.
        /// </summary>
        public TransactionModel Transaction { get; set; }
        /// <summary>
        /// Order id that the Pay handlers and Terminal write onto new rows. Execute copies
        /// Transaction.OrderId here unless it is empty or "0"; in that case the property keeps
        /// whatever it held before, which is null on a fresh instance.
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// Used by OrderCreditVoid and ExchangeCreditVoid, which call only the SemiTransaction
        /// overload that reads nothing from Transaction or OrderId.
        /// </summary>
        public TransactionService()
        {
        }

        /// <summary>
        /// Sets the model up front, so a later Execute argument is ignored for this instance.
        /// </summary>
        public TransactionService(TransactionModel orderTransaction)
        {
            Transaction = orderTransaction;
        }

        /// <summary>
        /// Entry point. It fills in Transaction and OrderId, gives the model a reference number if
        /// it has none, then returns whatever the tender handler returns. Handlers return a saved
        /// entity, an unsaved entity whose Notes carry an error text, or null for an unhandled
        /// TransType; an unlisted tender type also yields null.
        /// </summary>
        public Transactions Execute(TransactionModel orderTransaction = null)
        {
            // The optional argument is used only when no model was set, so reusing one instance
            // for a second call repeats the first transaction.
            if (Transaction == null) Transaction = orderTransaction;

            // An id of "0" is treated like a missing one, so OrderId is not overwritten with it.
            if (Transaction != null && !string.IsNullOrEmpty(Transaction.OrderId) && Transaction.OrderId != "0") OrderId = Transaction.OrderId;

            // An empty reference number is replaced with a 14-digit local time stamp in year,
            // month, day, hour, minute, second order. Two calls within the same second therefore
            // get the same EcrRefNum.
            if (string.IsNullOrEmpty(Transaction?.EcrRefNum))
                Transaction.EcrRefNum = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Credit, Debit and EbtFood all share the Terminal path. Coupon and Third throw
            // InvalidOperationException instead of returning.
            switch (Transaction.TenderType)
            {
                case (int)TransactionEnum.TransactionTenderType.Cash:
                    return Cash();

                case (int)TransactionEnum.TransactionTenderType.Credit:
                    return Terminal();

                case (int)TransactionEnum.TransactionTenderType.Debit:
                    return Terminal();

                case (int)TransactionEnum.TransactionTenderType.GiftCard:
                    return GiftCard();

                case (int)TransactionEnum.TransactionTenderType.LoyaltyPoints:
                    return Loyalty();

                case (int)TransactionEnum.TransactionTenderType.Credits:
                    return Credits();

                case (int)TransactionEnum.TransactionTenderType.EbtFood:
                    return Terminal();

                case (int)TransactionEnum.TransactionTenderType.Coupon:
                    return Coupon();

                case (int)TransactionEnum.TransactionTenderType.Virtual:
                    return Virtual();

                case (int)TransactionEnum.TransactionTenderType.Third:
                    return Third();

                case (int)TransactionEnum.TransactionTenderType.OrderCredit:
                    return OrderCredit();

                case (int)TransactionEnum.TransactionTenderType.HouseAccount:
                    return HouseAccount();

                case (int)TransactionEnum.TransactionTenderType.Check:
                    return Check();

                case (int)TransactionEnum.TransactionTenderType.ExchangeCredit:
                    return ExchangeCredit();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Cash dispatch. Payment, Void, Return and Adjust each have a handler; a null or other
        /// TransType returns null.
        /// </summary>
        private Transactions Cash()
        {
            switch (Transaction?.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return CashPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return CashVoid();

                case (int)TransactionEnum.TransactionType.Return:
                    return CashReturn();

                case (int)TransactionEnum.TransactionType.Adjust:
                    return CashAdjust();
            }

            return null;
        }

        /// <summary>
        /// Saves a cash payment. The incoming Id is kept, so InsertOrUpdate updates the row with
        /// that key when one exists and inserts otherwise. ApproveAmount is set to Amount because
        /// no device approves cash.
        /// </summary>
        private Transactions CashPay()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.Id = Transaction.Id;
            orderTransaction.OrderId = OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.CDP = Transaction.CDP;
            // The same "-1" TerminalId and empty BatchId are written by every handler that does
            // not go through a payment device.
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            orderTransaction.TransRefId = Transaction.TransRefId;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.Tips = Transaction.Tips;
            orderTransaction.IsMergePay = Transaction.IsMergePay;
            // Status is copied only when the caller gave one; otherwise the entity's own default
            // is saved.
            if (Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

            // InsertOrUpdate returns the saved entity, and that entity is what the caller
            // receives.
            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);

            return tr;
        }

        /// <summary>
        /// Saves a void as a new row that leaves the original payment untouched. No Id is copied,
        /// and the voided transaction's Id goes into TransRefId so the two rows are linked.
        /// </summary>
        private Transactions CashVoid()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.OrderId = Transaction.OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            // Here Transaction.Id is the Id of the transaction being voided, not of the new row.
            orderTransaction.TransRefId = Transaction.Id;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.Tips = Transaction.Tips;
            // Unlike CashReturn, the status is forced to Void whatever the caller sent.
            orderTransaction.Status = (sbyte)TransactionEnum.TransactionStatus.Void;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
            return tr;
        }

        /// <summary>
        /// Saves a cash return as a new row linked to the original through TransRefId, keeping any
        /// Status the caller sent.
        /// </summary>
        private Transactions CashReturn()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.OrderId = Transaction.OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            orderTransaction.TransRefId = Transaction.Id;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.Tips = Transaction.Tips;
            if (Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
            return tr;
        }

        /// <summary>
        /// Changes only the tips of an existing transaction. The entity built here is used just to
        /// carry the tip list; the stored row is read back afterwards.
        /// </summary>
        private Transactions CashAdjust()
        {
            Transactions transaction = new Transactions
            {
                Id = Transaction.Id,
                Tips = Transaction.Tips
            };

            if (transaction.Tips != null)
            {
                foreach (var tip in transaction.Tips)
                {
                    // Positive tips are inserted or updated, zero tips are deleted by their Id,
                    // and negative tips are left as they are. Tips of 2.50, 0 and -1 give one
                    // upsert, one delete and no write.
                    if (tip.Tips > 0 )
                        MySqlORM.DB.GetRepository<TransactionTips>().InsertOrUpdate(tip);

                    if (tip.Tips == 0 )
                        MySqlORM.DB.Delete<TransactionTips>(tip.Id).ExecuteAffrows();
                }
            }

            // Reload with IncludeMany so the caller sees the tips as now stored; ToOne yields null
            // when no row has this Id.
            transaction = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.Id).IncludeMany(t => t.Tips).ToOne();

            return transaction;
        }

        /// <summary>
        /// House account dispatch. Adjust is not handled and returns null.
        /// </summary>
        private Transactions HouseAccount()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return HouseAccountPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return HouseAccountVoid();

                case (int)TransactionEnum.TransactionType.Return:
                    return HouseAccountReturn();
            }

            return null;
        }

        /// <summary>
        /// Saves a house account charge, then adds Amount to the Credits of the HouseAccountMember
        /// whose key is DefinitionId. A charge of 40 on Credits of 100 leaves 140. The two writes
        /// run as separate statements.
        /// </summary>
        private Transactions HouseAccountPay()
        {
            var transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.CDP = Transaction.CDP;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

            // The Set expression is turned into an SQL increment, so the new value is computed by
            // the database from the current column rather than from a value read earlier.
            MySqlORM.DB.Update<HouseAccountMember>(Transaction.DefinitionId)
                .Set(u => u.Credits == u.Credits + transaction.Amount)
                .ExecuteAffrows();

            return tr;
        }

        /// <summary>
        /// Saves a void as a new row and subtracts Amount from the member's Credits. Voiding a 40
        /// charge takes 140 back to 100.
        /// </summary>
        private Transactions HouseAccountVoid()
        {
            var transaction = new Transactions();
            transaction.OrderId = Transaction.OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.TransRefId = Transaction.Id;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

            MySqlORM.DB.Update<HouseAccountMember>(Transaction.DefinitionId)
                .Set(u => u.Credits == u.Credits - transaction.Amount)
                .ExecuteAffrows();

            return tr;
        }

        /// <summary>
        /// Saves a return as a new row and, like the void, subtracts Amount from the member's
        /// Credits.
        /// </summary>
        private Transactions HouseAccountReturn()
        {
            var transaction = new Transactions();
            transaction.OrderId = Transaction.OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.TransRefId = Transaction.Id;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

            MySqlORM.DB.Update<HouseAccountMember>(Transaction.DefinitionId)
                .Set(u => u.Credits == u.Credits - transaction.Amount)
                .ExecuteAffrows();

            return tr;
        }

        /// <summary>
        /// Check dispatch. Adjust is not handled and returns null.
        /// </summary>
        private Transactions Check()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return CheckPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return CheckVoid();

                case (int)TransactionEnum.TransactionType.Return:
                    return CheckReturn();
            }

            return null;
        }

        /// <summary>
        /// Saves a check payment with the same fields and Id handling as CashPay.
        /// </summary>
        private Transactions CheckPay()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.Id = Transaction.Id;
            orderTransaction.OrderId = OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.CDP = Transaction.CDP;
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            orderTransaction.TransRefId = Transaction.TransRefId;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.Tips = Transaction.Tips;
            orderTransaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
            return tr;

        }

        /// <summary>
        /// Saves a check void as a new linked row. Unlike CashVoid it keeps the caller's Status
        /// instead of forcing Void.
        /// </summary>
        private Transactions CheckVoid()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.OrderId = Transaction.OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            orderTransaction.TransRefId = Transaction.Id;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Tips = Transaction.Tips;
            if (Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
            return tr;
        }

        /// <summary>
        /// Saves a check return as a new row linked to the original through TransRefId.
        /// </summary>
        private Transactions CheckReturn()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.OrderId = Transaction.OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            orderTransaction.TransRefId = Transaction.Id;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.Tips = Transaction.Tips;
            if (Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
            return tr;
        }

        /// <summary>
        /// Card tenders. When IsStandAlone is 1 it saves what the caller supplies; otherwise it
        /// runs the payment on the configured device and saves the approved reply. Missing
        /// terminal, unreachable port and declined requests all return unsaved entities carrying
        /// only Notes, and for declines TransactionResponse.
        /// </summary>
        private Transactions Terminal()
        {
            // Without terminal settings nothing is saved and only Notes is set.
            if (Transaction.Terminal == null)
            {
                return new Transactions()
                {
                    Notes = "Terminal Not Found"
                };
            }

            // A missing or "0" Id gets a new SnowflakeIDGenerator code from SharedCache.MachineId.
            // It is written back onto Transaction because later steps send this Id to the device
            // and look rows up by Transaction.Id.
            if (Transaction.Id == null || Transaction.Id == "0")
                Transaction.Id = SnowflakeIDGenerator.GetCode(SharedCache.MachineId).ToString();


            Transactions transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            // Unlike the other tenders, TerminalId holds the configured terminal's Id rather than
            // "-1".
            transaction.TerminalId = Transaction.Terminal.Id;
            transaction.TerminalTenderType = (short?)Transaction.TerminalTenderType;
            transaction.EbtType = Transaction.EbtType;
            transaction.SDP = Transaction.SDP;
            transaction.OrigRefNum = Transaction.OrigRefNum;
            transaction.EcrRefNum = Transaction.EcrRefNum;
            transaction.BatchId = string.Empty;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.OrderId = Transaction.OrderId;
            // CDP is stored only on payments; voids, returns and adjusts leave it at the entity
            // default.
            if (Transaction.TransType == (int)TransactionEnum.TransactionType.Payment)
                transaction.CDP = Transaction.CDP;
            transaction.RefId = Transaction.RefId;
            // This later assignment replaces the TransRefId copied above, so the entity carries
            // Transaction.Id here.
            transaction.TransRefId = Transaction.Id;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.IsLocked = Transaction.IsLocked;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            // Stand-alone mode never contacts the device.
            if (Transaction.IsStandAlone == 1)
            {
                Transactions tr = null;
                //Tips Adjust Save
                if (transaction.TransType == (int)TransactionEnum.TransactionType.Adjust)
                {
                    // A supplied signature is trimmed with SignatureCutter.Cut and stored in its
                    // own row, and that row's Id is linked to the transaction.
                    if (!string.IsNullOrEmpty(Transaction.Signature))
                        transaction.SignatureId = MySqlORM.DB.GetRepository<TransactionSignatures>().InsertOrUpdate(new TransactionSignatures { Signature = SignatureCutter.Cut(Transaction.Signature) }).Id;
                    // Only SignatureId is changed on the existing row. Without a signature, the
                    // entity's default SignatureId is written.
                    MySqlORM.DB.Update<Transactions>()
                                        .Where(t => t.Id == Transaction.Id)
                                        .Set(t => t.SignatureId, transaction.SignatureId)
                                        .ExecuteAffrows();

                    // Same tip rule as CashAdjust: positive upserted, zero deleted, negative
                    // skipped.
                    if (transaction.Tips != null)
                    {
                        foreach (var tip in transaction.Tips)
                        {
                            if (tip.Tips > 0)
                                MySqlORM.DB.GetRepository<TransactionTips>().InsertOrUpdate(tip);

                            if (tip.Tips == 0)
                                MySqlORM.DB.Delete<TransactionTips>(tip.Id).ExecuteAffrows();
                        }
                    }

                    // The adjusted row is reloaded with its tips and returned in place of the
                    // entity built above.
                    tr = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.Id).IncludeMany(t => t.Tips).ToOne();
                }
                else
                {
                    // EBT terminal tenders get EdcType "EBT", since no device reply supplies one
                    // in this mode.
                    if (transaction.TerminalTenderType == (short)TransactionEnum.TerminalTenderType.Ebt)
                        transaction.EdcType = "EBT";

                    // OrderId replaces the Transaction.OrderId copied above, and EntryMode
                    // "StandAlone" marks rows saved without the device.
                    transaction.OrderId = OrderId;
                    transaction.EntryMode = "StandAlone";

                    tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);
                }

                return tr;
            }
            else
            {
                #region real transaction call terminal, POS Mode

                // The device object comes from the telviRo.Terminals factory, chosen by the
                // terminal's Manufacturer, and is configured from the stored terminal settings.
                var terminal = new telviRo.Terminals.Terminal();

                var instance = terminal.GetTerminal(Transaction.Terminal.Manufacturer);

                instance.CommunicationType = Transaction.Terminal.CommunicationType;
                instance.IpAddress = Transaction.Terminal.Ip;
                instance.Port = Transaction.Terminal.Port;
                instance.Timeout = Transaction.Terminal.TimeOut;

                instance.IsLog = Transaction.Terminal.IsLog == 1 ? true : false;
                instance.AccountNumber = Transaction.Terminal.AccountNumber;

                // Checks the device port with a one-second timeout before any Init. An unreachable
                // port returns "Connect Error" without saving. Port goes through int.Parse, so a
                // non-numeric port throws FormatException.
                var isOpen = HelperFunctions.IsPortOpen(instance.IpAddress.ToString(), int.Parse(instance.Port), TimeSpan.FromSeconds(1));
                if (!isOpen)
                {
                    return new Transactions()
                    {
                        Notes = "Connect Error"
                    };
                }

                // The device is initialised first, then the request fields are set, and Execute
                // below sends them.
                instance.Init();
                instance.SetTenderType((int)transaction.TerminalTenderType);
                instance.SetTransactionType((int)transaction.TransType);
                instance.SetEcrRefNum(transaction.EcrRefNum);
                instance.SetTransactionId(transaction.Id);
                // The OrderId property, not Transaction.OrderId, is sent to the device.
                instance.SetOrderId(OrderId);

                // Only the value 1 turns on the duplicate override; any other value leaves it
                // unset.
                if (Transaction.IsForceDuplicate == 1)
                    instance.SetForceDuplicate(true);

                //Signature capture,  For Credit and Debit pay only
                if (Transaction.TransType == (Int32)TransactionEnum.TransactionType.Payment &&
                Transaction.Terminal.IsScreenPinpad == 0 &&
                Transaction.Terminal.PinpadSignature == 1 &&
                !string.IsNullOrEmpty(Transaction.Terminal.SignaturePermission))
                {
                    // SignaturePermission is a comma list of sbyte tender codes: "1,2" gives [1,
                    // 2]. An empty item such as in "1,,2" makes sbyte.Parse throw FormatException.
                    var signaturePermission = Transaction.Terminal.SignaturePermission.Split(',').Select(sbyte.Parse).ToList();
                    // TerminalTenderType.Value needs a value here; a null TerminalTenderType
                    // throws InvalidOperationException.
                    if (signaturePermission.Contains(Transaction.TerminalTenderType.Value) && Transaction.Terminal.IsScreenPinpad == 0)
                    {
                        // Signature is requested when SignatureAmount is 0, or when Amount reaches
                        // SignatureAmount on a Debit or Credit tender. With a threshold of 25, a
                        // credit sale of 30 asks for one, a sale of 20 does not, and a permitted
                        // EBT tender is never asked.
                        if (Transaction.Terminal.SignatureAmount == 0 || 
                            (Transaction.Terminal.SignatureAmount <= Transaction.Amount 
                            && (Transaction.TerminalTenderType == (Int32)TransactionEnum.TerminalTenderType.Debit || 
                            Transaction.TerminalTenderType == (Int32)TransactionEnum.TerminalTenderType.Credit)))
                        {
                            instance.SetTransactionSignature(true);
                        }
                    }
                }

                //Pin Tip Adjustment
                if (Transaction.TransType == (Int32)TransactionEnum.TransactionType.Payment &&
                Transaction.Terminal.IsScreenPinpad == 0 &&
                Transaction.Terminal.PinpadTipAdjustment == 1)
                {
                    // Tip prompting on the pinpad is turned on only for payments, and only when
                    // the terminal has no screen pinpad and PinpadTipAdjustment is 1.
                    instance.SetTipSuggestion(true);
                }

                // OrigRefNum is sent only when the caller gave one.
                if (!string.IsNullOrEmpty(Transaction.OrigRefNum)) instance.SetOrigRefNum(Transaction.OrigRefNum);
                // Voids and non-positive amounts send no amount.
                if (Transaction.Amount > 0 && Transaction.TransType != (int)TransactionEnum.TransactionType.Void) instance.SetTransactionAmount(Transaction.Amount);
                // Only the first tip in the list is sent, both here for adjusts and below for
                // payments; the others are still saved later.
                if (Transaction.TransType == (int)TransactionEnum.TransactionType.Adjust && Transaction.Tips != null && Transaction.Tips.Count > 0)
                {
                    instance.SetAdjustTipAmount(Transaction.Tips[0].Tips);
                }
                if (Transaction.TransType == (int)TransactionEnum.TransactionType.Payment && Transaction.Tips != null && Transaction.Tips.Count > 0)
                {
                    instance.SetTipAmount(Transaction.Tips[0].Tips);
                }
                // EbtType is sent only for EBT terminal tenders.
                if (Transaction.TerminalTenderType == (int)TransactionEnum.TerminalTenderType.Ebt) instance.SetEbtType(Transaction.EbtType);

                instance.Execute();

                // Only a reply whose ResponseCode is exactly "000000" is saved. A null reply or
                // any other code goes to the failure branch.
                var response = instance.GetTransactionResponse();
                if (response != null && response.ResponseCode == "000000")
                {

                    #region Signature

                    // Signatures from the caller and from the device are each stored. The device
                    // one is saved second, so its Id wins when both exist. A failed save is only
                    // written to Debug output, and the transaction is still recorded.
                    if (!string.IsNullOrEmpty(Transaction.Signature))
                    {
                        try
                        {
                            var signature = new TransactionSignatures 
                            {
                                Signature = SignatureCutter.Cut(Transaction.Signature)
                            };

                            var signatureResult = MySqlORM.DB.GetRepository<TransactionSignatures>().InsertOrUpdate(signature);

                            transaction.SignatureId = signatureResult.Id;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                        }
                    }

                    if (!string.IsNullOrEmpty(response.SignatureData))
                    {
                        try
                        {
                            var signature = new TransactionSignatures
                            {
                                Signature = SignatureCutter.Cut(response.SignatureData)
                            };

                            var signatureResult = MySqlORM.DB.GetRepository<TransactionSignatures>().InsertOrUpdate(signature);

                            transaction.SignatureId = signatureResult.Id;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);

                        }
                    }

                    // The image data is cleared before the reply is serialised into
                    // TransactionResponse, so it is not stored twice.
                    response.SignatureData = string.Empty;
                    #endregion

                    // Approved values from the device replace what the request carried, including
                    // EcrRefNum, OrigRefNum and EbtType.
                    transaction.AuthCode = response.AuthCode;
                    transaction.Card = response.Account;
                    transaction.CardHolder = response.CardHolder;
                    transaction.EdcType = response.EdcType;
                    transaction.EbtType = response.EbtType;
                    transaction.EcrRefNum = response.EcrRefNum;
                    transaction.OrigRefNum = response.OrigRefNum;
                    // The stored ApproveAmount leaves out the tip. A reply approving 55.00 with a
                    // 5.00 tip stores 50.00, and the tip is saved on its own below.
                    transaction.ApproveAmount = response.ApproveAmount - response.TipAmount;
                    transaction.OrderId = OrderId;
                    transaction.EntryMode = response.EntryMode;
                    transaction.TransactionResponse = SerializeData.Serialize(response);
                    transaction.Notes = Transaction.Notes;
                    transaction.TransRefId = Transaction.Id;
                    transaction.DefinitionId = Transaction.DefinitionId;
                    transaction.Tips = Transaction.Tips;

                    // EdcType is parsed case-insensitively into EDCType. On a match,
                    // TerminalTenderType becomes that enum's numeric value; otherwise the
                    // request's value stays.
                    if (Enum.TryParse(response.EdcType, true, out TransactionEnum.EDCType _tendertype))
                        transaction.TerminalTenderType = (short?)_tendertype;

                    //Tips Adjust Save
                    Transactions tr = new Transactions();
                    // Adjusts change an existing row and its tips instead of inserting a new
                    // transaction.
                    if (transaction.TransType == (int)TransactionEnum.TransactionType.Adjust)
                    {
                        // SignatureId is updated on the original row, which is found by
                        // Transaction.Id.
                        MySqlORM.DB.Update<Transactions>()
                                        .Where(t => t.Id == Transaction.Id)
                                        .Set(t => t.SignatureId, transaction.SignatureId)
                                        .ExecuteAffrows();

                        if (transaction.Tips != null)
                        {
                            foreach (var tip in transaction.Tips)
                            {
                                // Each tip in the list must equal the device's TipAmount. A
                                // mismatch throws InvalidDataException("Tips Error") before that
                                // tip is written and before Close is reached.
                                if (tip.Tips != response.TipAmount)
                                {
                                    throw new InvalidDataException("Tips Error");
                                }

                                if (tip.Tips > 0)
                                    MySqlORM.DB.GetRepository<TransactionTips>().InsertOrUpdate(tip);

                                if (tip.Tips == 0)
                                    MySqlORM.DB.Delete<TransactionTips>(tip.Id).ExecuteAffrows();
                            }
                        }

                        // Returns the adjusted row with its tips as now stored.
                        tr = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.Id).IncludeMany(t => t.Tips).ToOne();
                    }
                    else
                    {
                        // Payments, voids and returns are inserted or updated as one row carrying
                        // the device reply.
                        tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

                        //Save Gratuity as follow transaction
                        if (response.TipAmount > 0)
                        {
                            // A device-reported tip becomes a TransactionTips row of type
                            // Gratuity, linked to the saved transaction's Id.
                            TransactionTips tips = new TransactionTips();
                            tips.OrderId = transaction.OrderId;
                            tips.TransactionId = tr.Id;
                            tips.Tips = response.TipAmount;
                            tips.TenderType = transaction.TenderType;
                            tips.Title = transaction.TenderName;
                            tips.Type = (sbyte)TransactionEnum.TransactionTipsType.Gratuity;
                            MySqlORM.DB.GetRepository<TransactionTips>().InsertOrUpdate(tips);
                        }
                    }

                    // Card balances are set on the returned object after saving, so they reach the
                    // caller but are not written by this save.
                    tr.Balance = response.Balance;
                    tr.Balance2 = response.Balance2;
                    // The device is closed only after its reply has been fully used; the failure
                    // branch closes it too.
                    instance.Close();


                    return tr;
                }
                else
                {
                    // Declined or missing replies produce an unsaved entity. ResponseCode goes
                    // into TransactionResponse and ResponseMessage into Notes; a null reply leaves
                    // both empty.
                    Transactions failedTransaction = new Transactions();
                    if (response != null)
                    {
                        failedTransaction.TransactionResponse = response.ResponseCode;
                        failedTransaction.Notes = response.ResponseMessage;
                    }
                    instance.Close();


                    return failedTransaction;
                }

                #endregion
            }
        }

        /// <summary>
        /// Gift card dispatch. Payment, Return, Void and Adjust are handled; any other TransType
        /// returns null.
        /// </summary>
        private Transactions GiftCard()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return GiftCardPay();

                case (int)TransactionEnum.TransactionType.Return:
                    return GiftCardReturn();

                case (int)TransactionEnum.TransactionType.Void:
                    return GiftCardVoid();

                case (int)TransactionEnum.TransactionType.Adjust:
                    return GiftCardAdjust();
            }
            return null;
        }

        /// <summary>
        /// Redeems Redeem from the gift card whose Id is DefinitionId while recording Amount as the
        /// payment. On success it returns the saved row. Otherwise it returns an unsaved entity
        /// whose Notes say "Not Enough Credits" or "Gift Card Not Found".
        /// </summary>
        private Transactions GiftCardPay()
        {
            var transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.CDP = Transaction.CDP;
            transaction.Redeem = Transaction.Redeem;
            transaction.TerminalId = "-1";
            transaction.Card = Transaction.Card;
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.RefId = Transaction.RefId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            var orderTransaction = new Transactions();
            // The card check, debit, transaction row and card log run in one database transaction,
            // so they commit together.
            MySqlORM.DB.Transaction(() =>
            {
                // ForUpdate locks the card row for the rest of the transaction. Concurrent
                // redemptions of the same card therefore wait, and the balance check matches the
                // debit below.
                var giftCard = MySqlORM.DB.Select<GiftcardLists>().ForUpdate().Where(l => l.Id == transaction.DefinitionId).First();

                if (giftCard != null)
                {
                    // Equal balances pass: Credits 20 with Redeem 20 leaves 0.
                    if (giftCard.Credits >= Transaction.Redeem)
                    {
                        MySqlORM.DB.Update<GiftcardLists>().Set(c => c.Credits == c.Credits - Transaction.Redeem)
                            .Where(c => c.Id == giftCard.Id)
                            .ExecuteAffrows();

                        orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

                        // The log stores the redemption as a negative movement and computes
                        // Balance from the locked read. Credits 50 and Redeem 20 log Transaction
                        // -20 and Balance 30.
                        var cardTransaction = new GiftCardTransactions()
                        {
                            TransId = orderTransaction.Id,
                            Type = (sbyte)TransactionEnum.GiftCardType.Payment,
                            CardId = giftCard.Id,
                            CardNumber = giftCard.CardNumber,
                            Sales = 0,
                            OrderId = orderTransaction.OrderId,
                            Transaction = -orderTransaction.Redeem,
                            Balance = giftCard.Credits - orderTransaction.Redeem,
                            Status = (sbyte)TransactionEnum.GiftCardsLogStatus.Normal,
                        };

                        MySqlORM.DB.Insert<GiftCardTransactions>(cardTransaction).ExecuteAffrows();
                    }
                    else
                    {
                        orderTransaction.Notes = "Not Enough Credits";
                    }
                }
                else
                {
                    orderTransaction.Notes = "Gift Card Not Found";
                }
            });

            return orderTransaction;
        }

        /// <summary>
        /// Puts value back on the gift card used by an earlier transaction and saves a return row
        /// linked to it. When the original has no card log or no positive Redeem, it returns an
        /// empty unsaved entity without any Notes.
        /// </summary>
        private Transactions GiftCardReturn()
        {
            var orderTransaction = new Transactions();

            MySqlORM.DB.Transaction(() =>
            {
                // The original transaction row, found by Transaction.Id, is locked so two returns
                // against it are handled one after the other.
                var transaction = MySqlORM.DB.Select<Transactions>().ForUpdate().Where(l => l.Id == Transaction.Id).First();

                if (transaction != null)
                {
                    var trans = MySqlORM.DB.Select<GiftCardTransactions>().Where(l => l.TransId == transaction.Id).ToOne();
                    if (trans != null && transaction.Redeem > 0)
                    {
                        // Only a card with Status 1 is credited. Otherwise the throw rolls back
                        // everything done in this transaction.
                        var giftCard = MySqlORM.DB.Select<GiftcardLists>().Where(c => c.Id == trans.CardId).Where(g => g.Status == 1).ToOne();
                        if (giftCard == null) throw new InvalidDataException("Gift Card Not Found");
                        // The card gets back the return's Amount. A return of 8 on a card holding
                        // 30 leaves 38.
                        MySqlORM.DB.Update<GiftcardLists>().Set(c => c.Credits == c.Credits + Transaction.Amount)
                             .Where(c => c.Id == giftCard.Id)
                             .ExecuteAffrows();

                        // The Recharge log keeps the original transaction's Id in TransId and its
                        // own Balance from the card value read above plus Amount.
                        var cardTransaction = new GiftCardTransactions()
                        {
                            Type = (sbyte)TransactionEnum.GiftCardType.Recharge,
                            OrderId = transaction.OrderId,
                            CardId = giftCard.Id,
                            CardNumber = giftCard.CardNumber,
                            Sales = 0,
                            TransId = transaction.Id,
                            Transaction = Transaction.Amount,
                            Balance = giftCard.Credits + Transaction.Amount,
                            Status = (sbyte)TransactionEnum.GiftCardsLogStatus.Normal,
                        };

                        MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(cardTransaction); 

                        orderTransaction = new Transactions();
                        orderTransaction.OrderId = Transaction.OrderId;
                        orderTransaction.Amount = Transaction.Amount;
                        orderTransaction.ApproveAmount = Transaction.Amount;
                        orderTransaction.TransactionType = Transaction.TransactionType;
                        orderTransaction.Change = Transaction.Change;
                        orderTransaction.TenderType = Transaction.TenderType;
                        orderTransaction.TenderName = Transaction.TenderName;
                        orderTransaction.TransType = Transaction.TransType;
                        orderTransaction.OperatorId = Transaction.OperatorId;
                        orderTransaction.StationId = Transaction.StationId;
                        orderTransaction.TerminalId = "-1";
                        orderTransaction.BatchId = string.Empty;
                        orderTransaction.ShiftId = Transaction.ShiftId;
                        orderTransaction.RefId = Transaction.RefId;
                        orderTransaction.TransRefId = Transaction.Id;
                        // The card number comes from the stored original row, not from the
                        // request.
                        orderTransaction.Card = transaction.Card;
                        orderTransaction.Notes = Transaction.Notes;
                        orderTransaction.DefinitionId = Transaction.DefinitionId;
                        orderTransaction.Tips = Transaction.Tips;
                        if(Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

                        // This replaces the empty result with the saved return row.
                        orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
                    }
                }
                else
                {
                    orderTransaction.Notes = "Transaction Not Found";
                }
            });
            return orderTransaction;
        }

        /// <summary>
        /// Voids a gift card redemption in place. It credits the card with Transaction.Amount, sets
        /// the original row's Status to Void and writes a Recharge log. No new transaction row is
        /// made, and the original row is returned after reloading.
        /// </summary>
        private Transactions GiftCardVoid()
        {
            var orderTransaction = new Transactions();
            MySqlORM.DB.Transaction(() =>
            {
                var transaction = MySqlORM.DB.Select<Transactions>().ForUpdate().Where(l => l.Id == Transaction.Id).First();

                if (transaction != null)
                {
                    var trans = MySqlORM.DB.Select<GiftCardTransactions>().Where(l => l.TransId == transaction.Id).ToOne();
                    if (trans != null && transaction.Redeem > 0)
                    {
                        // A missing or inactive card throws, and the whole void rolls back.
                        var giftCard = MySqlORM.DB.Select<GiftcardLists>().Where(c => c.Id == trans.CardId).Where(g => g.Status == 1).ToOne();
                        if (giftCard == null) throw new InvalidDataException("Gift Card Not Found");
                        MySqlORM.DB.Update<GiftcardLists>().Set(c => c.Credits == c.Credits + Transaction.Amount)
                        .Where(c => c.Id == giftCard.Id)
                        .ExecuteAffrows();

                        MySqlORM.DB.Update<Transactions>()
                            .Set(t => t.Status == (sbyte)TransactionEnum.TransactionStatus.Void)
                            .Where(t => t.Id == transaction.Id)
                            .ExecuteAffrows();

                        var cardTransaction = new GiftCardTransactions()
                        {
                            Type = (sbyte)TransactionEnum.GiftCardType.Recharge,
                            OrderId = transaction.OrderId,
                            CardId = giftCard.Id,
                            CardNumber = giftCard.CardNumber,
                            Sales = 0,
                            Transaction = transaction.Redeem,
                            Balance = giftCard.Credits + transaction.Redeem,
                            Status = (sbyte)TransactionEnum.GiftCardsLogStatus.Normal,
                        };

                        MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(cardTransaction);

                        // Reloaded so the caller sees the Void status that was just written.
                        orderTransaction = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == transaction.Id).ToOne();
                    }
                }
                else
                {
                    // An unknown Transaction.Id returns an unsaved entity with Notes "Transaction
                    // Not Found".
                    orderTransaction.Notes = "Transaction Not Found";
                }
            });
            return orderTransaction;
        }

        /// <summary>
        /// Changes only the tips on a gift card transaction, with the same rule and reload as
        /// CashAdjust.
        /// </summary>
        private Transactions GiftCardAdjust()
        {
            Transactions transaction = new Transactions
            {
                Id = Transaction.Id,
                Tips = Transaction.Tips
            };

            if (transaction.Tips != null)
            {
                foreach (var tip in transaction.Tips)
                {
                    if (tip.Tips > 0)
                        MySqlORM.DB.GetRepository<TransactionTips>().InsertOrUpdate(tip);

                    if (tip.Tips == 0)
                        MySqlORM.DB.Delete<TransactionTips>(tip.Id).ExecuteAffrows();
                }
            }

            transaction = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.Id).IncludeMany(t => t.Tips).ToOne();

            return transaction;
        }

        /// <summary>
        /// Loyalty points dispatch. Only Payment and Void are handled; any other TransType returns
        /// null.
        /// </summary>
        private Transactions Loyalty()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return LoyaltyPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return LoyaltyVoid();
            }
            return null;
        }

        /// <summary>
        /// Pays with loyalty points. It locks the customer whose Id is DefinitionId, takes Redeem
        /// points, saves the row and logs the redemption, all in one transaction. Points 500 with
        /// Redeem 200 leave 300. Shortfalls and missing customers return an unsaved entity with
        /// Notes.
        /// </summary>
        private Transactions LoyaltyPay()
        {
            var transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.CDP = Transaction.CDP;
            transaction.Redeem = Transaction.Redeem;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.RefId = Transaction.RefId;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Card = Transaction.Card;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            var orderTransaction = new Transactions();
            MySqlORM.DB.Transaction(() =>
            {
                var loyalty = MySqlORM.DB.Select<LoyaltyCustomers>().ForUpdate().Where(l => l.Id == transaction.DefinitionId).First();

                if (loyalty != null)
                {
                    // Equal values pass, so a customer can spend every point.
                    if (loyalty.Points >= Transaction.Redeem)
                    {
                        MySqlORM.DB.Update<LoyaltyCustomers>().Set(c => c.Points == c.Points - Transaction.Redeem)
                            .Where(c => c.Id == loyalty.Id)
                            .ExecuteAffrows();

                        orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

                        // The redeem log takes its order and point values from the saved row.
                        var logs = new LoyaltyRedeemLogs()
                        {
                            TransId = orderTransaction.Id,
                            CustomerId = loyalty.Id,
                            OrderId = orderTransaction.OrderId,
                            Point = orderTransaction.Redeem,
                            Status = (sbyte)TransactionEnum.LoyaltyLogStatus.Normal,
                        };

                        MySqlORM.DB.Insert<LoyaltyRedeemLogs>(logs).ExecuteAffrows();
                    }
                    else
                    {
                        orderTransaction.Notes = "Not Enough Points";
                    }
                }
                else
                {
                    orderTransaction.Notes = "Customer Not Found";
                }
            });

            return orderTransaction;
        }

        /// <summary>
        /// Reverses a points payment. It gives Redeem points back to the customer named by the
        /// stored DefinitionId, marks the transaction and its redeem logs Void, and writes a Return
        /// entry to the points log. When Redeem is not positive, nothing changes and an empty
        /// entity is returned.
        /// </summary>
        private Transactions LoyaltyVoid()
        {
            var orderTransaction = new Transactions();
            MySqlORM.DB.Transaction(() =>
            {
                var transaction = MySqlORM.DB.Select<Transactions>().ForUpdate().Where(l => l.Id == Transaction.Id).First();

                if (transaction != null)
                {
                    if (transaction.Redeem > 0)
                    {
                        // Values come from the locked stored row, not from the request. A stored
                        // Redeem of 200 on 300 points gives 500.
                        MySqlORM.DB.Update<LoyaltyCustomers>().Set(c => c.Points == c.Points + transaction.Redeem)
                            .Where(c => c.Id == transaction.DefinitionId)
                            .ExecuteAffrows();

                        MySqlORM.DB.Update<Transactions>()
                            .Set(t => t.Status == (sbyte)TransactionEnum.TransactionStatus.Void)
                            .Where(t => t.Id == transaction.Id)
                            .ExecuteAffrows();

                        MySqlORM.DB.Update<LoyaltyRedeemLogs>()
                           .Set(t => t.Status == (sbyte)TransactionEnum.TransactionStatus.Void)
                           .Where(t => t.TransId == transaction.Id)
                           .ExecuteAffrows();

                        // Cost records the stored ApproveAmount of the voided payment.
                        var log = new LoyaltyPointsLogs
                        {
                            Type = (sbyte)TransactionEnum.LoyaltyLogType.Return,
                            TransId = transaction.Id,
                            OrderId = transaction.OrderId,
                            CustomerId = transaction.DefinitionId,
                            Point = transaction.Redeem,
                            Cost = transaction.ApproveAmount,
                            Notes = transaction.Notes,
                            Status = (sbyte)TransactionEnum.LoyaltyLogStatus.Normal,
                        };

                        MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(log);

                        // Reloaded so the caller sees the Void status.
                        orderTransaction = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == transaction.Id).ToOne();
                    }
                }
                else
                {
                    orderTransaction.Notes = "Transaction Not Found";
                }
            });
            return orderTransaction;

        }

        /// <summary>
        /// Loyalty credits dispatch. Payment, Void and Return are handled; any other TransType
        /// returns null.
        /// </summary>
        private Transactions Credits()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return CreditsPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return CreditsVoid();

                case (int)TransactionEnum.TransactionType.Return:
                    return CreditsReturn();
            }
            return null;
        }

        /// <summary>
        /// Pays with a loyalty customer's stored Credits, using the same locking as LoyaltyPay.
        /// Unlike the points path, a shortfall or missing customer throws Exception. That rolls
        /// back the transaction and reaches the caller instead of returning Notes. Credits 80 with
        /// Redeem 30 leave 50.
        /// </summary>
        private Transactions CreditsPay()
        {
            var transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.TenderName = Transaction.TenderName;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.CDP = Transaction.CDP;
            transaction.Redeem = Transaction.Redeem;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.RefId = Transaction.RefId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Card = Transaction.Card;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            Transactions orderTransaction = null;
            MySqlORM.DB.Transaction(() =>
            {
                var loyalty = MySqlORM.DB.Select<LoyaltyCustomers>().ForUpdate().Where(l => l.Id == transaction.DefinitionId).First();

                if (loyalty != null)
                {
                    if (loyalty.Credits >= Transaction.Redeem)
                    {
                        MySqlORM.DB.Update<LoyaltyCustomers>().Set(c => c.Credits == c.Credits - Transaction.Redeem)
                            .Where(c => c.Id == loyalty.Id)
                            .ExecuteAffrows();

                        orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

                        //Insert to logs only for billpayer
                        var billPayer = MySqlORM.DB.Select<OrderLists>().Where(t => t.OrderId == orderTransaction.OrderId).ToOne();
                        // The credits log is written only when the order's BillPayer is this
                        // customer. Paying someone else's order still takes the credits but adds
                        // no log row.
                        if (billPayer != null && billPayer.BillPayer == loyalty.Id)
                        {
                            var credits = new LoyaltyCreditsLogs()
                            {
                                TransId = orderTransaction.Id,
                                CustomerId = loyalty.Id,
                                OrderId = orderTransaction.OrderId,
                                Credits = orderTransaction.Redeem,
                                Type = (sbyte)TransactionEnum.LoyaltyLogType.Default,
                                Status = (sbyte)TransactionEnum.LoyaltyLogStatus.Normal,
                            };

                            MySqlORM.DB.Insert<LoyaltyCreditsLogs>(credits).ExecuteAffrows();
                        }
                    }
                    else
                    {
                        throw new Exception("loyalty credit not enough");
                    }
                }
                else
                {
                    throw new Exception("loyalty account not found");
                }
            });

            return orderTransaction;
        }

        /// <summary>
        /// Reverses a credits payment. It restores Redeem credits and marks the transaction and its
        /// credit logs Void. When a points log exists for this transaction and customer, it also
        /// takes those points back and writes a Return entry. Non-positive Redeem changes nothing
        /// and returns an empty entity.
        /// </summary>
        private Transactions CreditsVoid()
        {
            var orderTransaction = new Transactions();
            MySqlORM.DB.Transaction(() =>
            {
                var transaction = MySqlORM.DB.Select<Transactions>().ForUpdate().Where(l => l.Id == Transaction.Id).First();

                if (transaction != null)
                {
                    if (transaction.Redeem > 0)
                    {
                        // A stored Redeem of 30 on Credits of 50 gives 80.
                        MySqlORM.DB.Update<LoyaltyCustomers>().Set(c => c.Credits == c.Credits + transaction.Redeem)
                            .Where(c => c.Id == transaction.DefinitionId)
                            .ExecuteAffrows();

                        MySqlORM.DB.Update<Transactions>()
                            .Set(t => t.Status == (sbyte)TransactionEnum.TransactionStatus.Void)
                            .Where(t => t.Id == transaction.Id)
                            .ExecuteAffrows();

                        MySqlORM.DB.Update<LoyaltyCreditsLogs>()
                           .Set(t => t.Status == (sbyte)TransactionEnum.TransactionStatus.Void)
                           .Where(t => t.TransId == transaction.Id)
                           .ExecuteAffrows();

                        // Points are matched on both the transaction Id and the customer, so
                        // points logged for another customer are left alone.
                        var loyalty = MySqlORM.DB.Select<LoyaltyPointsLogs>().Where(t => t.TransId == transaction.Id).Where(t => t.CustomerId == transaction.DefinitionId).ToOne();
                        if (loyalty != null)
                        {
                            // If that log shows 12 points, the customer's Points drop by 12.
                            MySqlORM.DB.Update<LoyaltyCustomers>().Set(c => c.Points == c.Points - loyalty.Point)
                                .Where(c => c.Id == transaction.DefinitionId)
                                .ExecuteAffrows();

                            var log = new LoyaltyPointsLogs
                            {
                                Type = (sbyte)TransactionEnum.LoyaltyLogType.Return,
                                TransId = transaction.Id,
                                OrderId = transaction.OrderId,
                                CustomerId = transaction.DefinitionId,
                                Point = loyalty.Point,
                                Cost = transaction.ApproveAmount,
                                Notes = transaction.Notes,
                                Status = (sbyte)TransactionEnum.LoyaltyLogStatus.Normal,
                            };

                            MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(log);
                        }

                        // Reloaded so the caller sees the Void status.
                        orderTransaction = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == transaction.Id).ToOne();
                    }
                }
                else
                {
                    orderTransaction.Notes = "Transaction Not Found";
                }
            });

            return orderTransaction;
        }


        /// <summary>
        /// Saves a credits return and, when the original transaction has an active credits log,
        /// takes the logged credits back off the customer. Everything runs in one database
        /// transaction, so any throw also undoes the return row saved first.
        /// </summary>
        private Transactions CreditsReturn()
        {
            Transactions orderTransaction = new Transactions();
            MySqlORM.DB.Transaction(() =>
            {
                // A return without DefinitionId throws InvalidDataException before anything is
                // written.
                if (string.IsNullOrEmpty(Transaction.DefinitionId)) throw new InvalidDataException("Data Not Found");
                var transaction = new Transactions();
                transaction.OrderId = Transaction.OrderId;
                transaction.TenderName = Transaction.TenderName;
                transaction.Amount = Transaction.Amount;
                transaction.ApproveAmount = Transaction.Amount;
                transaction.TransactionType = Transaction.TransactionType;
                transaction.Change = Transaction.Change;
                transaction.TenderType = Transaction.TenderType;
                transaction.TransType = Transaction.TransType;
                transaction.OperatorId = Transaction.OperatorId;
                transaction.StationId = Transaction.StationId;
                transaction.TerminalId = "-1";
                transaction.BatchId = string.Empty;
                transaction.ShiftId = Transaction.ShiftId;
                transaction.RefId = Transaction.RefId;
                transaction.TransRefId = Transaction.Id;
                transaction.Notes = Transaction.Notes;
                transaction.DefinitionId = Transaction.DefinitionId;
                transaction.Tips = Transaction.Tips;
                if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

                var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);
                orderTransaction = tr;

                // The original transaction is found through TransRefId, not through
                // Transaction.Id.
                var tran = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.TransRefId).ToOne();
                if (tran != null && string.IsNullOrEmpty(tr.DefinitionId))
                {
                    var credit = MySqlORM.DB.Select<OrderCredits>().Where(t => t.Id == tran.OrderCreditRefId).ToOne();
                    if (credit != null 
                        && credit.Status == 0)
                    {
                        if (credit.Credit != credit.Balance) throw new InvalidDataException("No Enough Credits to Refound");

                        MySqlORM.DB.Update<OrderCredits>().Where(o => o.Id == tr.OrderCreditRefId).Set(t => t.Status == -1).ExecuteAffrows();
                    }
                    else
                    {
                        throw new InvalidDataException("Transaction Locked");
                    }
                }

                // Only a credits log with Status 1 is reversed. Without one the return row stays
                // saved and no balance changes.
                if (tran != null && !string.IsNullOrEmpty(tr.DefinitionId))
                {
                    var credit = MySqlORM.DB.Select<LoyaltyCreditsLogs>().Where(t => t.TransId == tran.Id).ToOne();
                    if (credit != null &&
                        credit.Status == 1)
                    {
                        var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(l => l.Id == tr.DefinitionId).ToOne();
                        if (customer == null) throw new InvalidDataException("Customer Not Found");

                        // A log of 30 credits with a customer holding 50 leaves 20. Holding 20
                        // throws, and the return row is rolled back.
                        if (customer.Credits < credit.Credits) throw new InvalidDataException("No Enough Credits to Refound");

                        // Status -1 on the log keeps the same credits from being reversed twice.
                        MySqlORM.DB.Update<LoyaltyCreditsLogs>().Where(t => t.TransId == tran.Id).Set(t => t.Status == -1).ExecuteAffrows();
                        MySqlORM.DB.Update<LoyaltyCustomers>().Where(l => l.Id == tr.DefinitionId).Set(l => l.Credits == l.Credits - credit.Credits).ExecuteAffrows();
                    }
                }
            });
            return orderTransaction;
        }

        /// <summary>
        /// Coupon payments are not processed here and always throw.
        /// </summary>
        private Transactions Coupon()
        {
            throw new InvalidOperationException("COUPON");
        }

        /// <summary>
        /// Virtual tender dispatch. Only Payment and Void are handled.
        /// </summary>
        private Transactions Virtual()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return VirtualPay();
                case (int)TransactionEnum.TransactionType.Void:
                    return VirtualVoid();
            }

            return null;
        }

        /// <summary>
        /// Saves a virtual tender payment like CashPay, also copying TenderTypeExtend.
        /// </summary>
        private Transactions VirtualPay()
        {
            Transactions orderTransaction = new Transactions();
            orderTransaction.Id = Transaction.Id;
            orderTransaction.OrderId = OrderId;
            orderTransaction.Amount = Transaction.Amount;
            orderTransaction.ApproveAmount = Transaction.Amount;
            orderTransaction.TransactionType = Transaction.TransactionType;
            orderTransaction.Change = Transaction.Change;
            orderTransaction.TenderType = Transaction.TenderType;
            orderTransaction.TenderName = Transaction.TenderName;
            orderTransaction.TransType = Transaction.TransType;
            orderTransaction.OperatorId = Transaction.OperatorId;
            orderTransaction.StationId = Transaction.StationId;
            orderTransaction.CDP = Transaction.CDP;
            orderTransaction.TerminalId = "-1";
            orderTransaction.BatchId = string.Empty;
            orderTransaction.ShiftId = Transaction.ShiftId;
            orderTransaction.RefId = Transaction.RefId;
            orderTransaction.TransRefId = Transaction.TransRefId;
            orderTransaction.Notes = Transaction.Notes;
            orderTransaction.DefinitionId = Transaction.DefinitionId;
            orderTransaction.TenderTypeExtend = Transaction.TenderTypeExtend;
            orderTransaction.Tips = Transaction.Tips;
            orderTransaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) orderTransaction.Status = Transaction.Status;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(orderTransaction);
            return tr;
        }

        /// <summary>
        /// Saves a virtual void as a new linked row whose status is forced to Void.
        /// </summary>
        private Transactions VirtualVoid()
        {
            var transaction = new Transactions();
            transaction.OrderId = Transaction.OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.TransRefId = Transaction.Id;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            transaction.Status = (sbyte)TransactionEnum.TransactionStatus.Void;

            var tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

            return tr;
        }

        /// <summary>
        /// Third-party payments are not processed here and always throw.
        /// </summary>
        private Transactions Third()
        {
            throw new InvalidOperationException("THIRD");
        }

        /// <summary>
        /// Order credit dispatch. Only Payment and Void are handled.
        /// </summary>
        private Transactions OrderCredit()
        {
            switch (Transaction.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return OrderCreditPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return OrderCreditVoid();
            }
            return null;
        }

        /// <summary>
        /// Pays against an OrderCredits record. It saves the row, lowers the credit's Balance by
        /// ApproveAmount and sets a new status, then returns the saved row with the resulting
        /// balance in Balance2. The save and the balance update share one transaction.
        /// </summary>
        private Transactions OrderCreditPay()
        {
            Transactions orderTransaction = new Transactions();
            var transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.CDP = Transaction.CDP;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.OrderCreditRefId = Transaction.OrderCreditRefId;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Balance = Transaction.Balance;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            MySqlORM.DB.Transaction(() => 
            {
                orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

                //update orderCredit status
                if (Transaction != null && Transaction.OrderCreditRefId != null && !string.IsNullOrEmpty(Transaction.OrderCreditRefId))
                {
                    // This read has no lock, unlike the gift card and loyalty reads.
                    var credit = MySqlORM.DB.Select<OrderCredits>().Where(t => t.Id == Transaction.OrderCreditRefId).ToOne();
                    // The status comes from the balance before this payment. Paying is the default
                    // and becomes Partial when some balance has already been used. It becomes Paid
                    // when the payment equals the balance. For Credit 100: paying 40 on Balance
                    // 100 gives Paying and 60; paying 20 on 60 gives Partial and 40; paying 40 on
                    // 40 gives Paid and 0.
                    sbyte status = (int)TransactionEnum.CreditStatus.Paying;
                    if (credit.Balance > 0 && credit.Balance != credit.Credit) status = (sbyte)TransactionEnum.CreditStatus.Partial;
                    if (credit.Balance == transaction.ApproveAmount) status = (sbyte)TransactionEnum.CreditStatus.Paid;

                    // Only credits in status 0 or 2 accept payments. Anything else throws "Invalid
                    // Payment" and rolls back the saved row.
                    if (credit != null
                        && (credit.Status == 0 || credit.Status == 2))
                    {
                        MySqlORM.DB.Update<OrderCredits>()
                            .Where(o => o.Id == credit.Id)
                            .Set(o => o.Balance == o.Balance - transaction.ApproveAmount)
                            .Set(t => t.Status == status)
                            .ExecuteAffrows();
                    }
                    else
                    {
                        throw new Exception("Invalid Payment");
                    }
                }
            });


            // Read after the commit, so Balance2 shows the balance this payment left. It is set
            // only on the returned object.
            var credits = MySqlORM.DB.Select<OrderCredits>().Where(t => t.Id == Transaction.OrderCreditRefId).ToOne();
            if (credits != null) orderTransaction.Balance2 = credits.Balance;

            return orderTransaction;
        }

        /// <summary>
        /// Voids an order credit payment. It saves a void row linked to the payment, then adds the
        /// original payment's ApproveAmount back to the credit's Balance. The credit's status is
        /// not changed. Voiding a 40 payment on Balance 60 gives 100.
        /// </summary>
        private Transactions OrderCreditVoid()
        {
            var orderTransaction = new Transactions();

            var transaction = new Transactions();
            transaction.OrderId = Transaction.OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.OrderCreditRefId = Transaction.OrderCreditRefId;
            transaction.TransRefId = Transaction.Id;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            transaction.Status = (sbyte)TransactionEnum.TransactionStatus.Void;

            MySqlORM.DB.Transaction(() => 
            {
                // A fresh service is enough because this SemiTransaction overload only upserts the
                // entity passed to it.
                TransactionService transactionService = new TransactionService();
                orderTransaction = transactionService.SemiTransaction(transaction);

                // The amount added back comes from the stored row named by TransRefId, not from
                // the request's Amount.
                var tran = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.TransRefId).ToOne();
                if (tran != null)
                {
                    var credit = MySqlORM.DB.Select<OrderCredits>().Where(t => t.Id == tran.OrderCreditRefId).ToOne();
                    if (credit != null)
                    {
                        MySqlORM.DB.Update<OrderCredits>()
                            .Where(o => o.Id == transaction.OrderCreditRefId)
                            .Set(o => o.Balance == o.Balance + tran.ApproveAmount)
                            .ExecuteAffrows();
                    }
                }
            });

            return orderTransaction;
        }


        /// <summary>
        /// Exchange credit dispatch. Only Payment and Void are handled.
        /// </summary>
        private Transactions ExchangeCredit()
        {
            switch (Transaction?.TransType)
            {
                case (int)TransactionEnum.TransactionType.Payment:
                    return ExchangeCreditPay();

                case (int)TransactionEnum.TransactionType.Void:
                    return ExchangeCreditVoid();
            }
            return null;
        }

        /// <summary>
        /// Saves an exchange credit payment without changing any OrderCredits record. It then reads
        /// that record's current balance into Balance2 on the returned object.
        /// </summary>
        private Transactions ExchangeCreditPay()
        {
            Transactions orderTransaction = new Transactions();

            var transaction = new Transactions();
            transaction.Id = Transaction.Id;
            transaction.OrderId = OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.CDP = Transaction.CDP;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.OrderCreditRefId = Transaction.OrderCreditRefId;
            transaction.TransRefId = Transaction.TransRefId;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Balance = Transaction.Balance;
            transaction.Tips = Transaction.Tips;
            transaction.IsMergePay = Transaction.IsMergePay;
            if (Transaction.Status.HasValue) transaction.Status = Transaction.Status;

            orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);

            var credits = MySqlORM.DB.Select<OrderCredits>().Where(t => t.Id == Transaction.OrderCreditRefId).ToOne();
            if (credits != null) orderTransaction.Balance2 = credits.Balance;

            return orderTransaction;
        }

        /// <summary>
        /// Voids an exchange credit payment. It saves a void row, reverses an active loyalty
        /// credits log of the original transaction, and adds the original ApproveAmount back to the
        /// linked OrderCredits balance, all in one transaction.
        /// </summary>
        private Transactions ExchangeCreditVoid()
        {
            Transactions orderTransaction = new Transactions();

            // A positive Amount returns an empty entity at once, so only zero or negative amounts
            // are voided.
            if (Transaction.Amount > 0) return orderTransaction;


            var transaction = new Transactions();
            transaction.OrderId = Transaction.OrderId;
            transaction.Amount = Transaction.Amount;
            transaction.ApproveAmount = Transaction.Amount;
            transaction.TransactionType = Transaction.TransactionType;
            transaction.Change = Transaction.Change;
            transaction.TenderType = Transaction.TenderType;
            transaction.TenderName = Transaction.TenderName;
            transaction.TransType = Transaction.TransType;
            transaction.OperatorId = Transaction.OperatorId;
            transaction.StationId = Transaction.StationId;
            transaction.TerminalId = "-1";
            transaction.BatchId = string.Empty;
            transaction.ShiftId = Transaction.ShiftId;
            transaction.RefId = Transaction.RefId;
            transaction.OrderCreditRefId = Transaction.OrderCreditRefId;
            transaction.TransRefId = Transaction.Id;
            transaction.Notes = Transaction.Notes;
            transaction.DefinitionId = Transaction.DefinitionId;
            transaction.Tips = Transaction.Tips;
            transaction.Status = (sbyte)TransactionEnum.TransactionStatus.Void;

            MySqlORM.DB.Transaction(() =>
            {
                TransactionService transactionService = new TransactionService();
                orderTransaction = transactionService.SemiTransaction(transaction);

                var tran = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.TransRefId).ToOne();
                // Loyalty credits are reversed only when the void names a customer and the
                // original has a log with Status 1.
                if (tran != null && !string.IsNullOrEmpty(transaction.DefinitionId))
                {
                    var credit = MySqlORM.DB.Select<LoyaltyCreditsLogs>().Where(t => t.TransId == tran.Id).ToOne();
                    if (credit != null
                        && credit.Status == 1)
                    {
                        var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(l => l.Id == transaction.DefinitionId).ToOne();
                        if (customer == null) throw new InvalidDataException("Customer Not Found");
                        // The customer must hold at least the logged credits, otherwise the throw
                        // rolls back the whole void.
                        if (customer.Credits < credit.Credits) throw new InvalidDataException("No Enough Credits to Refund");

                        MySqlORM.DB.Update<LoyaltyCreditsLogs>().Where(t => t.TransId == tran.Id).Set(t => t.Status == -1).ExecuteAffrows();
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                            .Where(l => l.Id == transaction.DefinitionId)
                            .Set(l => l.Credits - credit.Credits)
                            .ExecuteAffrows();
                    }
                }

                // The order credit is looked up through the request's OrderCreditRefId and gets
                // back the original row's ApproveAmount.
                var _credit = MySqlORM.DB.Select<OrderCredits>().Where(t => t.Id == Transaction.OrderCreditRefId).ToOne();
                if (_credit != null)
                {
                    MySqlORM.DB.Update<OrderCredits>()
                        .Where(o => o.Id == transaction.OrderCreditRefId)
                        .Set(o => o.Balance == o.Balance + tran.ApproveAmount)
                        .ExecuteAffrows();
                }
            });

            return orderTransaction;
        }

        /// <summary>
        /// 950脱机交易
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Transactions SemiTransaction(Transactions transaction)
        {
            // Saves the given entity exactly as built with InsertOrUpdate and returns the stored
            // result; no field is changed.
            Transactions orderTransaction = new Transactions();
            orderTransaction = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);
            return orderTransaction;
        }


        /// <summary>
        /// 950脱机交易
        /// </summary>
        /// <param name="transactionData"></param>
        /// <returns></returns>
        public Transactions SemiTransaction(TerminalTransactionResponseModel transactionData)
        {

            // Records a terminal reply obtained elsewhere, using the shared Transaction model and
            // OrderId for order data, so both must be set first. Unlike Terminal, ApproveAmount
            // keeps any tip and no gratuity row is written. Adjust tips are not checked against
            // the reply.
            Transactions transaction = new Transactions();
            // Only ResponseCode "000000" is saved; other codes and a null reply take the else
            // branch.
            if (transactionData != null && transactionData.ResponseCode == "000000")
            {
                // A failed signature save is only written to Debug output and does not stop the
                // record.
                if (!string.IsNullOrEmpty(transactionData.SignatureData))
                {
                    try
                    {
                        var signature = new TransactionSignatures
                        {
                            Signature = SignatureCutter.Cut(transactionData.SignatureData),
                        };

                        var signatureResult = MySqlORM.DB.GetRepository<TransactionSignatures>().InsertOrUpdate(signature);

                        transaction.SignatureId = signatureResult.Id;
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }

                // Cleared before serialising so the image is not stored inside
                // TransactionResponse.
                transactionData.SignatureData = string.Empty;
                transaction.AuthCode = transactionData.AuthCode;
                transaction.Card = transactionData.Account;
                transaction.CardHolder = transactionData.CardHolder;
                transaction.EdcType = transactionData.EdcType;
                transaction.EbtType = transactionData.EbtType;
                transaction.EcrRefNum = transactionData.EcrRefNum;
                transaction.OrigRefNum = transactionData.OrigRefNum;
                // Convert.ToDecimal turns the reply's ApproveAmount into the stored decimal.
                transaction.ApproveAmount = Convert.ToDecimal(transactionData.ApproveAmount);
                transaction.OrderId = OrderId;
                transaction.EntryMode = transactionData.EntryMode;
                transaction.TransactionResponse = SerializeData.Serialize(transactionData);
                transaction.Notes = Transaction.Notes;
                transaction.TransType = Transaction.TransType;
                transaction.Amount = Transaction.Amount;
                transaction.TenderType = Transaction.TenderType;
                transaction.TransRefId = Transaction.Id;
                transaction.DefinitionId = Transaction.DefinitionId;
                transaction.Tips = Transaction.Tips;

                // As in Terminal, a recognised EdcType replaces TerminalTenderType; otherwise it
                // stays unset.
                if (Enum.TryParse(transactionData.EdcType, true, out TransactionEnum.EDCType _tendertype))
                    transaction.TerminalTenderType = (short?)_tendertype;

                var tr = new Transactions();
                //Tips Adjust Save
                if (transaction.TransType == (int)TransactionEnum.TransactionType.Adjust)
                {
                    // Adjusts update SignatureId and tips on the row named by Transaction.Id, then
                    // return that row reloaded with its tips.
                    MySqlORM.DB.Update<Transactions>()
                                    .Where(t => t.Id == Transaction.Id)
                                    .Set(t => t.SignatureId, transaction.SignatureId)
                                    .ExecuteAffrows();

                    if (transaction.Tips != null)
                    {
                        foreach (var tt in transaction.Tips)
                        {
                            if (tt.Tips > 0)
                                MySqlORM.DB.GetRepository<TransactionTips>().InsertOrUpdate(tt);

                            if (tt.Tips == 0)
                                MySqlORM.DB.Delete<TransactionTips>(tt.Id).ExecuteAffrows();
                        }
                    }

                    tr = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == Transaction.Id).IncludeMany(t => t.Tips).ToOne();
                }
                else
                {
                    tr = MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(transaction);
                }

                // Balances from the reply are set on the returned object after saving, so they are
                // not part of this save.
                tr.Balance = transactionData.Balance;
                tr.Balance2 = transactionData.Balance2;

                return tr;
            }
            else
            {
                // Failures return an unsaved entity carrying the reply's code and message, both
                // null when there is no reply.
                return new Transactions()
                {
                    TransactionResponse = transactionData?.ResponseCode,
                    Notes = transactionData?.ResponseMessage
                };
            }
        }

        /// <summary>
        /// 支付金额是否是全部
        /// </summary>
        /// <param name="orderLists"></param>
        /// <returns></returns>
        public sbyte? ValifyOrderStatus(OrderModel orderLists, List<Transactions> orderTransactions)
        {
            // Nothing is computed or written when the order or its items are missing; the method
            // returns null.
            if (orderLists.Order == null || orderLists.Order.Items == null) return null;


            // TotalPaid is written before the status is worked out, whatever status follows.
            UpdateOrderTotalPaid(orderLists, orderTransactions);

            decimal checkoutAmount = 0;
            // Only positive CDP values go into the CDP total, and only positive SDP values into
            // the SDP total.
            decimal CDP = orderTransactions.Where(t => t.CDP > 0).Sum(t => t.CDP);
            decimal SDP = orderTransactions.Where(t => t.SDP > 0).Sum(t => t.SDP);
            decimal MemberCDP = orderTransactions.Where(t => t.CDP < 0).Sum(t => Math.Abs(t.CDP));
            // The paid side is the sum of ApproveAmount over all given transactions, including
            // voids and returns as stored.
            decimal sumTransAmount = orderTransactions.Sum(TransactionAmount);
            decimal checkOutDue = 0;
            // An order Total of 0 keeps the amount due at 0, whatever the CDP settings.
            if (orderLists.Order.Total != 0)
            {
                #region 是否含税

                // The base amount due is Total minus CDP already collected minus AdjustFee. Total
                // 100, CDP 3.5 and AdjustFee 2 give 94.5.
                checkoutAmount = orderLists.Order.Total - CDP - orderLists.Order.AdjustFee;

                // With IsItemPriceWithCdp 0, the base amount due above is kept.
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 0)
                {
                    checkOutDue = orderLists.Order.Total * GlobalCache.ParameterCache.CdpRate;
                }

                // With IsItemPriceWithCdp 1, the full Total is due, and the collected CDP (rounded
                // to 3 places) plus AdjustFee count as paid. For Total 100, CDP 3.5 and AdjustFee
                // 2, approvals of 94.5 reach 100.
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 1)
                {
                    checkOutDue = orderLists.Order.Total * GlobalCache.ParameterCache.CdpRate;

                    checkoutAmount = orderLists.Order.Total;

                    CDP = System.Math.Round(CDP, 3, MidpointRounding.AwayFromZero);
                    sumTransAmount += CDP + orderLists.Order.AdjustFee;
                }

                // With IsItemPriceWithCdp 2, the amount due grows by Total times CdpRate and drops
                // by AdjustFee, and collected CDP counts as paid. Total 100, rate 0.035 and
                // AdjustFee 2 give 101.5 due.
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 2)
                {
                    checkOutDue = orderLists.Order.Total * GlobalCache.ParameterCache.CdpRate;
                    checkoutAmount = orderLists.Order.Total + checkOutDue - orderLists.Order.AdjustFee;

                    CDP = System.Math.Round(CDP, 3, MidpointRounding.AwayFromZero);
                    sumTransAmount += CDP;
                }

                // With IsItemPriceWithCdp 3, the amount due is Total minus AdjustFee plus
                // collected SDP, and CDP is not used.
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    checkoutAmount = orderLists.Order.Total - orderLists.Order.AdjustFee + SDP;
                }

                #endregion
            }

            // The amount due is kept at the rounded value only when the paid total matches it
            // exactly; otherwise it is cut down to whole cents. For 10.005 due, paying 10.01
            // matches the rounded value, and paying 10.00 matches the truncated one.
            decimal truncateAmount = Math.Truncate(checkoutAmount * 100) / 100;
            decimal _amount = Math.Round(checkoutAmount, 2, MidpointRounding.AwayFromZero);
            checkoutAmount = sumTransAmount == _amount
                ? _amount
                : truncateAmount;
            // Paid totals are rounded half away from zero to cents before the comparisons below.
            sumTransAmount = Math.Round(sumTransAmount, 2, MidpointRounding.AwayFromZero);

            #region new version
            // The checks run in order, and the first match writes PaymentStatus to both the order
            // object and OrderLists. Nothing paid and nothing due gives 1 when there are
            // transactions and 0 when there are none.
            if (sumTransAmount == 0 && checkoutAmount == 0 && orderTransactions != null && orderTransactions.Count > 0)
            {
                orderLists.Order.PaymentStatus = 1;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                .Set(o => o.PaymentStatus == 1)
                .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;
            }
            if (sumTransAmount == 0 && checkoutAmount == 0 && orderTransactions != null && orderTransactions.Count == 0)
            {
                orderLists.Order.PaymentStatus = 0;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                    .Set(o => o.PaymentStatus == 0)
                    .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;

            }
            // Any other case where nothing has been paid gives 0.
            if (sumTransAmount == 0)
            {
                orderLists.Order.PaymentStatus = 0;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                    .Set(o => o.PaymentStatus == 0)
                    .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;

            }
            // When nothing is due but something has been paid, the result is 1.
            if (checkoutAmount <= 0)
            {
                orderLists.Order.PaymentStatus = 1;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                    .Set(o => o.PaymentStatus == 1)
                    .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;

            }
            // Paying some but less than due gives 2. Paying 30 on 50 due gives 2.
            if (sumTransAmount > 0 && sumTransAmount < checkoutAmount && checkoutAmount > 0)
            {
                orderLists.Order.PaymentStatus = 2;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                    .Set(o => o.PaymentStatus == 2)
                    .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;

            }
            // A negative paid total below a positive amount due gives 0.
            if (sumTransAmount < checkoutAmount)
            {
                orderLists.Order.PaymentStatus = 0;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                    .Set(o => o.PaymentStatus == 0)
                    .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;

            }
            // Paying the full amount or more gives 1.
            if (sumTransAmount >= checkoutAmount)
            {
                orderLists.Order.PaymentStatus = 1;
                MySqlORM.DB.Update<OrderLists>(orderLists.Order.Id)
                    .Set(o => o.PaymentStatus == 1)
                    .ExecuteAffrows();

                return orderLists.Order.PaymentStatus;
            }
            #endregion


            return null;
        }


        /// <summary>
        /// Works out a fee offset for the EBT items of an order, using payments with TenderType 3
        /// and EbtType "F" counted by ApproveAmount. The payment is spread over taxable EBT items
        /// from highest tax down, and the tax rate is charged on the part each item absorbs. It
        /// returns 0 without items or without such payments.
        /// </summary>
        public decimal GetAdjustFees(OrderModel orderModel, List<Transactions> orderTransactions, OrderListModel orderList)
        {
            if (orderList == null || orderList.Items == null) return 0;



            decimal sumOrderItemNotEbt = orderList.Items.Where(item => item.IsEbt == 0).Sum(item => item.Total + item.Tax - item.Discount);
            decimal sumOrderItemEbt = orderList.Items.Where(item => item.IsEbt == 1).Sum(item => item.Total + item.Tax - item.Discount);
            decimal sumTransactionTax = orderList.Items.Where(item => item.IsEbt == 1).Sum(item => item.Tax);
            decimal sumTransAmount = orderTransactions.Sum(f => f.Amount);
            decimal sumTransFdpAmount = orderTransactions.Where(e => e.TenderType == 3).Sum(f => f.Amount);
            // This overload counts approved amounts; the TransactionModel overload counts
            // requested Amount.
            decimal sumTransActFdpAmount = orderTransactions.Where(e => e.TenderType == 3).Where(f => f.EbtType == "F").Sum(f => f.ApproveAmount);
            decimal sumTransCashAmount = sumTransAmount - sumTransFdpAmount;
            decimal adjustFeesMax = 0;

            // Items with larger Tax come first, so they absorb the payment before lower-taxed
            // items.
            List<OrderItemModel> items = orderList.Items.Where(i => i.IsEbt == 1).OrderByDescending(t => t.Tax).ToList();

            if (sumTransActFdpAmount == 0) return 0;

            decimal sumItems = 0;
            // cdpRate stays 0 unless IsCdpAccount is 1 and CdpRate is positive.
            decimal cdpRate = 0;
            if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0) cdpRate = GlobalCache.ParameterCache.CdpRate;
            // First pass: sum the prices of EBT items that carry any tax. Each IsItemPriceWithCdp
            // mode takes the price in its own way, and the sum caps the payment below.
            foreach (var item in items)
            {
                // TaxCalculator turns each percentage into a fraction, so taxes of 5 and 2.25 give
                // 0.0725.
                decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));

                //cdp without tax hase no tax value item total
                if (GlobalCache.ParameterCache.IsCdpAccount == 0 || GlobalCache.ParameterCache.CdpRate == 0)
                {
                    if (sumTax > 0) sumItems += item.Total;
                }

                //cdp with tax cdp rate >0 IsItemPriceWithCdp==0  total qx cdp rate
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 0)
                {
                    // In mode 0 the CDP share is taken off the price: 10 at rate 0.035 counts as
                    // 9.65.
                    if (sumTax > 0) sumItems += item.Total - item.Total * cdpRate;
                }

                //cdp with tax cdp rate >0 IsItemPriceWithCdp==1  total qx total/1+cdp rate * cdp rate
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 1)
                {
                    // In mode 1 the price already includes CDP, so that share is removed: 10.35 at
                    // rate 0.035 counts as 10.00.
                    if (sumTax > 0) sumItems += item.Total - (item.Total / (1 + cdpRate)) * cdpRate;
                }

                //cdp with tax cdp rate > 0  IsItemPriceWithCdp ==2
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 2)
                {
                    if (sumTax > 0) sumItems += item.Total;
                }
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    if (sumTax > 0) sumItems += item.Total;
                }
            }

            //total NI ,NI= Price+7.25% - Tax,最多是total 

            if (sumTransActFdpAmount > sumItems)
            {
                // The payment counts only up to the taxable EBT total: paying 30 against 25 of
                // taxable items uses 25.
                sumTransActFdpAmount = sumItems;
            }

            // Running total of item prices, including tax-free items, so they still take up part
            // of the payment.
            decimal itemTotals = 0;
            foreach (var item in items)
            {
                decimal sumTotalPrice = item.Total;
                //CDP without TAX, Can EBT partial
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 0)
                {
                    sumTotalPrice = item.Total;
                }

                //cdp with tax cdp rate >0 IsItemPriceWithCdp==1  total qx total/1+cdp rate * cdp rate
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 1)
                {
                    // In mode 1 the price and discount are both taken back out of CDP: Total 10.35
                    // and Discount 1.035 at rate 0.035 give 9.00.
                    sumTotalPrice = item.Total / (1 + cdpRate) - item.Discount / (1 + cdpRate);
                }

                //cdp with tax cdp rate > 0  IsItemPriceWithCdp ==2 
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 2)
                {
                    sumTotalPrice = item.Total;
                }

                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    sumTotalPrice = item.Total;
                }
                itemTotals += sumTotalPrice;

                // The mode 3 branch depends on IsItemPriceWithCdp alone. Its formula, price times
                // tax, gives the same value as the price*(1+tax)-price form in the other branch.
                if (GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    if (item.IsTaxFree == 0)
                    {
                        // Items the payment fully covers add price times tax. The first item it
                        // only partly covers adds tax on the covered part, and the loop stops
                        // there. Paying 15 over two items of 10 at 0.0725 gives 0.725 plus
                        // 5×0.0725=0.3625, for 1.0875.
                        if (sumTransActFdpAmount - itemTotals >= 0)
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            adjustFeesMax += sumTotalPrice * sumTax;
                        }
                        else
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            adjustFeesMax += (sumTransActFdpAmount - itemTotals + sumTotalPrice) * sumTax;
                            break;
                        }
                    }
                }
                else
                {
                    // Tax-free items add nothing, but their price is still in the running total.
                    if (item.IsTaxFree == 0)
                    {
                        if (sumTransActFdpAmount - itemTotals >= 0)
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            // price*(1+tax)-price is the item's tax: 10 at 0.0725 gives 0.725.
                            adjustFeesMax += sumTotalPrice * (1 + sumTax) - sumTotalPrice;
                        }
                        else
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            if (sumTransActFdpAmount - itemTotals >= 0)
                            {
                                adjustFeesMax += sumTotalPrice * (1 + sumTax) - sumTotalPrice;
                            }
                            // The partly covered item adds tax only on the part the payment
                            // reaches: the remaining payment minus the running total plus this
                            // item's price.
                            if (sumTransActFdpAmount - itemTotals < 0)
                            {
                                adjustFeesMax += (sumTransActFdpAmount - itemTotals + sumTotalPrice) *
                                                 sumTax;
                                break;
                            }
                        }
                    }
                }
            }

            //NI = Price + 7.25% - Tax
            return adjustFeesMax;
        }

        /// <summary>
        /// Same calculation as the Transactions overload, for transactions not yet saved.
        /// </summary>
        public decimal GetAdjustFees(OrderModel orderModel, List<TransactionModel> orderTransactions, OrderListModel orderList)
        {
            if (orderList == null || orderList.Items == null) return 0;


            decimal sumOrderItemNotEbt = orderList.Items.Where(item => item.IsEbt == 0).Sum(item => item.Total + item.Tax - item.Discount);
            decimal sumOrderItemEbt = orderList.Items.Where(item => item.IsEbt == 1).Sum(item => item.Total + item.Tax - item.Discount);
            decimal sumTransactionTax = orderList.Items.Where(item => item.IsEbt == 1).Sum(item => item.Tax);
            decimal sumTransAmount = orderTransactions.Sum(f => f.Amount);
            decimal sumTransFdpAmount = orderTransactions.Where(e => e.TenderType == 3).Sum(f => f.Amount);
            // Counts requested Amount for TenderType 3 payments with EbtType "F", since no
            // approved amount exists yet.
            decimal sumTransActFdpAmount = orderTransactions.Where(e => e.TenderType == 3).Where(f => f.EbtType == "F").Sum(f => f.Amount);
            decimal sumTransCashAmount = sumTransAmount - sumTransFdpAmount;
            decimal adjustFeesMax = 0;

            // Highest-tax EBT items come first, as in the other overload.
            List<OrderItemModel> items = orderList.Items.Where(i => i.IsEbt == 1).OrderByDescending(t => t.Tax).ToList();

            // No matching payment means no fee offset.
            if (sumTransActFdpAmount == 0) return 0;

            decimal sumItems = 0;
            decimal cdpRate = 0;
            if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0) cdpRate = GlobalCache.ParameterCache.CdpRate;
            // Taxable EBT price total for the chosen mode, used to cap the payment.
            foreach (var item in items)
            {
                decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));

                //cdp without tax hase no tax value item total
                if (GlobalCache.ParameterCache.IsCdpAccount == 0 || GlobalCache.ParameterCache.CdpRate == 0)
                {
                    if (sumTax > 0) sumItems += item.Total;
                }

                //cdp with tax cdp rate >0 IsItemPriceWithCdp==0  total qx cdp rate
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 0)
                {
                    if (sumTax > 0) sumItems += item.Total - item.Total * cdpRate;
                }

                //cdp with tax cdp rate >0 IsItemPriceWithCdp==1  total qx total/1+cdp rate * cdp rate
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 1)
                {
                    if (sumTax > 0) sumItems += item.Total - (item.Total / (1 + cdpRate)) * cdpRate;
                }

                //cdp with tax cdp rate > 0  IsItemPriceWithCdp ==2
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 2)
                {
                    if (sumTax > 0) sumItems += item.Total;
                }

                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    if (sumTax > 0) sumItems += item.Total;
                }
            }

            //total NI ,NI= Price+7.25% - Tax,最多是total 

            if (sumTransActFdpAmount > sumItems)
            {
                // Payment is capped at the taxable EBT total.
                sumTransActFdpAmount = sumItems;
            }

            decimal itemTotals = 0;

            // The payment is spread over the items in order, charging each item's tax rate on the
            // part it covers.
            foreach (var item in items)
            {

                decimal sumTotalPrice = item.Total;
                //CDP without TAX, Can EBT partial
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 0)
                {
                    sumTotalPrice = item.Total;
                }

                //cdp with tax cdp rate >0 IsItemPriceWithCdp==1  total qx total/1+cdp rate * cdp rate
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 1)
                {
                    // In mode 1, price and discount are both divided by 1 plus the CDP rate.
                    sumTotalPrice = item.Total / (1 + cdpRate) - item.Discount / (1 + cdpRate);
                }

                //cdp with tax cdp rate > 0  IsItemPriceWithCdp ==2
                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 2)
                {
                    sumTotalPrice = item.Total;
                }

                if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    sumTotalPrice = item.Total;
                }
                itemTotals += sumTotalPrice;

                // Mode 3 charges price times tax on covered parts; the other modes reach the same
                // amount through price*(1+tax)-price.
                if (GlobalCache.ParameterCache.IsItemPriceWithCdp == 3)
                {
                    if (item.IsTaxFree == 0)
                    {
                        if (sumTransActFdpAmount - itemTotals >= 0)
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            adjustFeesMax += sumTotalPrice * sumTax;
                        }
                        else
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            adjustFeesMax += (sumTransActFdpAmount - itemTotals + sumTotalPrice) * sumTax;
                            break;
                        }
                    }
                }
                else
                {
                    if (item.IsTaxFree == 0)
                    {
                        // A fully covered item adds its whole tax.
                        if (sumTransActFdpAmount - itemTotals >= 0)
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            adjustFeesMax += sumTotalPrice * (1 + sumTax) - sumTotalPrice;
                        }
                        else
                        {
                            decimal sumTax = item.Taxes.Sum(t => TaxCalculator(t));
                            if (sumTransActFdpAmount - itemTotals >= 0)
                            {
                                adjustFeesMax += sumTotalPrice * (1 + sumTax) - sumTotalPrice;
                            }

                            // The first partly covered item adds tax on its covered part and ends
                            // the loop.
                            if (sumTransActFdpAmount - itemTotals < 0)
                            {
                                adjustFeesMax += (sumTransActFdpAmount - itemTotals + sumTotalPrice) *
                                                 sumTax;
                                break;
                            }
                        }
                    }
                }
            }

            //NI = Price + 7.25% - Tax
            return adjustFeesMax;
        }

        /// <summary>
        /// Writes OrderLists.TotalPaid for the order. It is the sum of ApproveAmount over
        /// transactions with Status 1 and TransType Payment. Payments of 30 and 20 plus a void give
        /// 50.
        /// </summary>
        private void UpdateOrderTotalPaid(OrderModel orderLists, List<Transactions> orderTransactions)
        {
            var orderId = orderLists.Order.Id;
            // A null list leaves TotalPaid as it is; an empty list writes 0.
            if (orderTransactions != null)
            {
                decimal TotalPaid = orderTransactions
                                    .Where(t => t.Status == 1)
                                    .Where(t => t.TransType == (sbyte)TransactionEnum.TransactionType.Payment)
                                    .Sum(o => o.ApproveAmount);

                MySqlORM.DB.Update<OrderLists>(orderId)
                    .Set(o => o.TotalPaid, TotalPaid)
                    .ExecuteAffrows();
            }
        }

        /// <summary>
        /// Turns a percentage tax value into a fraction: 7.25 gives 0.0725. A null tax counts as 0.
        /// </summary>
        private decimal TaxCalculator(OrderItemTax tax)
        {
            if (tax == null) return 0;
            decimal taxValue = tax.Value;
            return taxValue * new decimal(0.01);
        }

        /// <summary>
        /// Sum selector for the paid total in ValifyOrderStatus: a null entry adds 0, any other
        /// adds its ApproveAmount.
        /// </summary>
        private decimal TransactionAmount(Transactions transactions)
        {
            decimal amount = 0;
            if (transactions == null) return amount;

            amount = transactions.ApproveAmount;
            return amount;
        }
    }
}
