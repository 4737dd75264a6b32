/*
 * Drives a PAX payment terminal through POSLink2. Init builds the connection setting and registers
 * the terminal in a static map keyed by address and port. The Set methods stage request values on
 * the instance. Execute, Manage and BatchClose each run one terminal call and keep its outcome for
 * the matching Get method. These three use the terminal Init stores, so Init must run first.
 * Staged values are never reset, so a reused instance sends them again unless they are set anew.
 * Cancel works through the shared map, so any instance with the same IpAddress and Port reaches
 * the running terminal.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using POSLink2;
using POSLink2.Batch;
using POSLink2.CommSetting;
using POSLink2.Const;
using POSLink2.Manage;
using POSLink2.Transaction;
using POSLink2.Util;
using telviRo.Model.Terminal;
using telviRo.Terminals.Model;
using PosTerminal = POSLink2.Terminal;

namespace telviRo.Terminals
{
    /// <summary>
    /// PAX 终端 (POSLink2)
    /// </summary>
    public class PaxTerminal
    {
        /// <summary>
        /// Tender codes: 1 selects debit, 2 selects EBT, and every other value selects credit.
        /// </summary>
        private const int Debit = 1;
        private const int Ebt = 2;
        /// <summary>
        /// Transaction type 16 is mapped directly to a void sale instead of through the offset in
        /// PaxTransType.
        /// </summary>
        private const int Void = 16;
        /// <summary>
        /// The approval code is compared with the terminal reply to decide whether to fetch a
        /// signature.
        /// </summary>
        private const string Approved = "000000";

        /// <summary>
        /// Serializes use of the shared POSLink2 instance when terminals are added and removed.
        /// </summary>
        private static readonly object PosLinkLock = new object();
        /// <summary>
        /// Shared by all instances; a later Init for the same address and port replaces the earlier
        /// entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, PosTerminal> Connected = new ConcurrentDictionary<string, PosTerminal>();

        /// <summary>
        /// ToResponse passes codes outside 0 to 5 through unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> EntryModes = new Dictionary<string, string>
        {
            { "0", "Manual" }, { "1", "Swipe" }, { "2", "Contactless" }, { "3", "Scanner" }, { "4", "Chip" }, { "5", "Chip Fall Back Swipe" }
        };

        private PosTerminal terminal;
        private int tenderType;
        private int transactionType;
        private string ecrRefNum;
        private string transactionId;
        private string orderId;
        private string origRefNum;
        private string ebtType;
        private decimal transactionAmount;
        private decimal tipAmount;
        private bool forceDuplicate;
        private bool signature;
        private bool tipSuggestion;

        private TerminalTransactionResponseModel transactionResponse;
        private TerminalManageResponse manageResponse;
        private TerminalBatchResponse batchResponse;

        public string CommunicationType { get; set; }
        public string IpAddress { get; set; }
        public string Port { get; set; }
        public string Timeout { get; set; }
        public bool IsLog { get; set; }
        public string AccountNumber { get; set; }

        /// <summary>
        /// The identity used in the shared map; two instances with the same IpAddress and Port
        /// share one entry.
        /// </summary>
        private string Key => $"{IpAddress}:{Port}";

        public void Init()
        {
            // A non-numeric Port throws here, before anything is registered. A missing or
            // non-numeric Timeout becomes 60000.
            int port = int.Parse(Port);
            int timeout = int.TryParse(Timeout, out int t) ? t : 60000;
            // Matching ignores case; a null or unlisted type uses TCP.
            CommSetting setting = CommunicationType?.ToUpperInvariant() switch
            {
                "HTTP" => new HttpSetting(IpAddress, port, timeout),
                "HTTPS" => new HttpsSetting(IpAddress, port, timeout),
                "SSL" => new SslSetting(IpAddress, port, timeout),
                _ => new TcpSetting(IpAddress, port, timeout)
            };

            lock (PosLinkLock)
            {
                var posLink = global::POSLink2.POSLink2.GetPOSLink2();
                // IsLog switches logging on or off, and log files go to a Logs folder next to the
                // application.
                posLink.SetLogSetting(new LogSetting { Enabled = IsLog, FilePath = Path.Combine(AppContext.BaseDirectory, "Logs") });
                terminal = posLink.GetTerminal(setting);
            }
            // Registering under the key lets Cancel on another instance reach this terminal.
            Connected[Key] = terminal;
        }

        public void SetTenderType(int type) => tenderType = type;

        public void SetTransactionType(int type) => transactionType = type;

        public void SetEcrRefNum(string refNum) => ecrRefNum = refNum;

        public void SetTransactionId(string id) => transactionId = id;

        public void SetOrderId(string id) => orderId = id;

        public void SetForceDuplicate(bool force) => forceDuplicate = force;

        public void SetTransactionSignature(bool isSignature) => signature = isSignature;

        public void SetTipSuggestion(bool isTipSuggestion) => tipSuggestion = isTipSuggestion;

        public void SetOrigRefNum(string refNum) => origRefNum = refNum;

        public void SetTransactionAmount(decimal amount) => transactionAmount = amount;

        public void SetTipAmount(decimal amount) => tipAmount = amount;

        /// <summary>
        /// Writes the same field as SetTipAmount, so whichever runs last decides the tip sent.
        /// </summary>
        public void SetAdjustTipAmount(decimal amount) => tipAmount = amount;

        public void SetEbtType(string type) => ebtType = type;

        public void Execute()
        {
            var behavior = new TransactionBehavior();
            // Each flag is sent as "1" only when enabled; otherwise the behavior field keeps its
            // default.
            if (forceDuplicate) behavior.ForceDuplicate = "1";
            if (signature) behavior.SignatureAcquireFlag = "1";
            if (tipSuggestion) behavior.TipRequestFlag = "1";

            ExecutionResult result;
            switch (tenderType)
            {
                case Debit:
                    var debit = new DoDebitReq { TransactionType = PaxTransType(), TransactionBehavior = behavior };
                    Fill(debit.AmountInformation, debit.AccountInformation, debit.TraceInformation);
                    result = terminal.Transaction.DoDebit(debit, out DoDebitRsp debitRsp);
                    // Each branch passes its own response parts to ToResponse, tagged with the
                    // tender used, so all three share one mapping.
                    transactionResponse = ToResponse(result, debitRsp, debitRsp?.HostInformation, debitRsp?.AmountInformation, debitRsp?.AccountInformation, debitRsp?.TraceInformation, EdcType.Debit);
                    break;

                case Ebt:
                    var ebt = new DoEbtReq { TransactionType = PaxTransType(), TransactionBehavior = behavior };
                    Fill(ebt.AmountInformation, ebt.AccountInformation, ebt.TraceInformation);
                    result = terminal.Transaction.DoEbt(ebt, out DoEbtRsp ebtRsp);
                    transactionResponse = ToResponse(result, ebtRsp, ebtRsp?.HostInformation, ebtRsp?.AmountInformation, ebtRsp?.AccountInformation, ebtRsp?.TraceInformation, EdcType.Ebt);
                    break;

                default:
                    var credit = new DoCreditReq { TransactionType = PaxTransType(), TransactionBehavior = behavior };
                    Fill(credit.AmountInformation, credit.AccountInformation, credit.TraceInformation);
                    result = terminal.Transaction.DoCredit(credit, out DoCreditRsp creditRsp);
                    transactionResponse = ToResponse(result, creditRsp, creditRsp?.HostInformation, creditRsp?.AmountInformation, creditRsp?.AccountInformation, creditRsp?.TraceInformation, EdcType.Credit);
                    break;
            }

            // The signature is requested only after an approved transaction with signature
            // enabled. A failed or unapproved fetch leaves SignatureData unset and does not change
            // the transaction result.
            if (signature && transactionResponse.ResponseCode == Approved
                && terminal.Manage.GetSignature(out GetSignatureRsp signatureRsp).GetErrorCode() == ExecutionResult.Code.Ok
                && signatureRsp.ResponseCode == Approved)
            {
                transactionResponse.SignatureData = signatureRsp.SignatureData;
            }
        }

        public void Cancel()
        {
            // Looks up the terminal by address and port instead of using this instance's field, so
            // it works even on an instance that never ran Init.
            if (Connected.TryGetValue(Key, out PosTerminal running)) running.Cancel();
        }

        public void Manage()
        {
            // A failed call yields the numeric error code and the error name instead of the
            // terminal's reply.
            ExecutionResult result = terminal.Manage.Init(out InitRsp response);
            manageResponse = result.GetErrorCode() == ExecutionResult.Code.Ok
                ? new TerminalManageResponse { ResponseCode = response.ResponseCode, ResponseMessage = response.ResponseMessage }
                : new TerminalManageResponse { ResponseCode = ErrorCode(result), ResponseMessage = result.GetErrorCode().ToString() };
        }

        public void BatchClose()
        {
            ExecutionResult result = terminal.Batch.BatchClose(new BatchCloseReq(), out BatchCloseRsp response);
            // BatchNumber is null when the call fails or the reply carries no host information.
            batchResponse = result.GetErrorCode() == ExecutionResult.Code.Ok
                ? new TerminalBatchResponse { ResponseCode = response.ResponseCode, ResponseMessage = response.ResponseMessage, BatchNumber = response.HostInformation?.BatchNumber }
                : new TerminalBatchResponse { ResponseCode = ErrorCode(result), ResponseMessage = result.GetErrorCode().ToString() };
        }

        public void Close()
        {
            // A second Close, or a Close before Init, returns at once.
            if (terminal == null) return;
            // Removing by key and value drops the entry only if it still holds this instance's
            // terminal, so closing an older instance leaves a newer registration in place.
            Connected.TryRemove(new KeyValuePair<string, PosTerminal>(Key, terminal));
            lock (PosLinkLock) global::POSLink2.POSLink2.GetPOSLink2().RemoveTerminal(terminal);
            terminal = null;
        }

        public TerminalTransactionResponseModel GetTransactionResponse() => transactionResponse;

        public TerminalManageResponse GetManageResponse() => manageResponse;

        public TerminalBatchResponse GetBatchResponse() => batchResponse;

        /// <summary>
        /// telviRo transaction types are PAX transaction type codes (01 sale, 02 return, 06 adjust, 10 reload, 16 void, 23 balance)
        /// </summary>
        private TransType PaxTransType()
        {
            // Other codes are offset from TransType.Sale: code 1 maps to Sale, and code 2 maps to
            // the member whose value is one above Sale.
            if (transactionType == Void) return TransType.VoidSale;
            return (TransType)(transactionType + (int)TransType.Sale - 1);
        }

        private void Fill(AmountReq amount, AccountReq account, TraceReq trace)
        {
            // Amounts of zero or less leave the request fields unset rather than sending 0.
            if (transactionAmount > 0) amount.TransactionAmount = Cents(transactionAmount);
            if (tipAmount > 0) amount.TipAmount = Cents(tipAmount);
            if (!string.IsNullOrEmpty(ebtType)) account.EbtType = ebtType;
            // EcrRefNum is always copied, even when null; the other trace values are copied only
            // when non-empty.
            trace.EcrRefNum = ecrRefNum;
            if (!string.IsNullOrEmpty(origRefNum)) trace.OrigRefNum = origRefNum;
            if (!string.IsNullOrEmpty(transactionId)) trace.EcrTransID = transactionId;
            if (!string.IsNullOrEmpty(orderId)) trace.InvoiceNumber = orderId;
        }

        private static TerminalTransactionResponseModel ToResponse(ExecutionResult result, Response response, HostRsp host, AmountRsp amount, AccountRsp account, TraceRsp trace, EdcType edcType)
        {
            // On a failed call only the numeric error code and the error name are filled; amounts
            // and card details keep their defaults.
            if (result.GetErrorCode() != ExecutionResult.Code.Ok)
                return new TerminalTransactionResponseModel { ResponseCode = ErrorCode(result), ResponseMessage = result.GetErrorCode().ToString() };

            // Amounts come back as cents strings and are converted by Amount. OrigRefNum is taken
            // from the reply's RefNum, and entry-mode codes become names where EntryModes knows
            // them.
            return new TerminalTransactionResponseModel
            {
                ResponseCode = response.ResponseCode,
                ResponseMessage = response.ResponseMessage,
                ApproveAmount = Amount(amount?.ApproveAmount),
                TipAmount = Amount(amount?.TipAmount),
                Balance = Amount(amount?.Balance1),
                Balance2 = Amount(amount?.Balance2),
                AuthCode = host?.AuthCode,
                Account = account?.Account,
                CardHolder = account?.CardHolder,
                EdcType = edcType.ToString(),
                EbtType = account?.EbtType,
                EcrRefNum = trace?.EcrRefNum,
                OrigRefNum = trace?.RefNum,
                EntryMode = account?.EntryMode != null && EntryModes.TryGetValue(account.EntryMode, out string mode) ? mode : account?.EntryMode
            };
        }

        /// <summary>
        /// The error enum's numeric value as text, so failures fit the string ResponseCode field.
        /// </summary>
        private static string ErrorCode(ExecutionResult result) => ((int)result.GetErrorCode()).ToString();

        /// <summary>
        /// Converts dollars to a cents string, rounding halves away from zero: 12.345 becomes
        /// 1234.5 and then "1235".
        /// </summary>
        private static string Cents(decimal amount) => ((long)Math.Round(amount * 100, MidpointRounding.AwayFromZero)).ToString();

        /// <summary>
        /// The reverse of Cents: "1235" gives 12.35, and a null or non-numeric string gives 0.
        /// </summary>
        private static decimal Amount(string cents) => long.TryParse(cents, out long value) ? value / 100m : 0m;
    }
}
