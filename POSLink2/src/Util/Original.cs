/*
 * Holds the details of an original transaction and turns the fields that are set into one request
 * segment. Each property stores a plain string, except TransactionType, which converts between the
 * TransType enum and its stored string through Common. MakeOriginal walks the fields in a fixed
 * order and emits a KEY=value pair for each non-empty one, joined by the 0x1F unit separator, then
 * strips the final separator. PaymentService2000 and AuthorizationResponse are not emitted here;
 * TraceReq.MakeTraceRequestInfo reads them from this object instead.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Util
{
    /// <summary>
    /// 原始交易数据类
    /// </summary>
    [ComVisible(true)]
    [Guid("A75FE2BE-A4B7-48CC-B11E-B569892A30BF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Original
    {
        /// <summary>
        /// 原始交易的交易ID
        /// </summary>
        private string _transId;

        /// <summary>
        /// 原始交易的交易日期
        /// </summary>
        private string _transDate;

        /// <summary>
        /// 原始交易的卡号
        /// </summary>
        private string _pan;

        /// <summary>
        /// 原始交易的PAN到期日期
        /// </summary>
        private string _expiryDate;

        /// <summary>
        /// 原始交易的交易时间
        /// </summary>
        private string _transTime;

        /// <summary>
        /// 原始交易的结算日期
        /// </summary>
        private string _settlementDate;

        /// <summary>
        /// 原始交易的交易类型
        /// </summary>
        private string _transactionType;

        /// <summary>
        /// 原始交易的金额
        /// </summary>
        private string _amount;

        /// <summary>
        /// 原始交易的批次号
        /// </summary>
        private string _batchNumber;

        /// <summary>
        /// 原始交易的PaymentService2000
        /// </summary>
        private string _paymentService2000;

        /// <summary>
        /// 原始交易的AuthorizationResponse
        /// </summary>
        private string _authorizationResponse;

        /// <summary>
        /// The constructor leaves every field null. MakeOriginal treats null and empty alike, so an
        /// untouched instance produces an empty string.
        /// </summary>
        public Original()
        {
        }

        /// <summary>
        /// 原始交易的交易ID
        /// </summary>
        [Obsolete]
        public string TransId
        {
            // Although the property is marked Obsolete, its value is still sent: MakeOriginal
            // appends it as ORIGTRANSID, after every other key.
            get { return _transId; }
            set { _transId = value; }
        }

        /// <summary>
        /// 完成原始交易的信息
        /// </summary>
        /// <returns>原始交易的信息</returns>
        internal string MakeOriginal()
        {
            // Built by repeated concatenation. Every included pair ends with 0x1F, and only the
            // last of those separators is trimmed afterwards.
            var strOriginalInfo = "";

            // IsNullOrEmpty skips both unset (null) and blank fields. A field cleared to an empty
            // string therefore drops its key entirely rather than sending an empty value.
            if (!string.IsNullOrEmpty(_transDate))
            {
                strOriginalInfo += "ORIGTRANSDATE=";
                strOriginalInfo += _transDate;
                strOriginalInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_pan))
            {
                strOriginalInfo += "ORIGPAN=";
                strOriginalInfo += _pan;
                strOriginalInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_expiryDate))
            {
                strOriginalInfo += "ORIGEXPIRYDATE=";
                strOriginalInfo += _expiryDate;
                strOriginalInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_transTime))
            {
                strOriginalInfo += "ORIGTRANSTIME=";
                strOriginalInfo += _transTime;
                strOriginalInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_settlementDate))
            {
                strOriginalInfo += "ORIGSETTLEMENTDATE=";
                strOriginalInfo += _settlementDate;
                strOriginalInfo += "\x1f";
            }

            // The stored string is the one the TransactionType setter produced through
            // Common.ParseTransTypeToString, so the enum is never formatted here.
            if (!string.IsNullOrEmpty(_transactionType))
            {
                strOriginalInfo += "ORIGTRANSTYPE=";
                strOriginalInfo += _transactionType;
                strOriginalInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_amount))
            {
                strOriginalInfo += "ORIGAMOUNT=";
                strOriginalInfo += _amount;
                strOriginalInfo += "\x1f";
            }

            if (!string.IsNullOrEmpty(_batchNumber))
            {
                strOriginalInfo += "ORIGBATCHNUM=";
                strOriginalInfo += _batchNumber;
                strOriginalInfo += "\x1f";
            }

            // ORIGTRANSID comes last even though _transId is the first field declared. The order
            // of keys in the output follows these blocks, not the field declarations.
            if (!string.IsNullOrEmpty(_transId))
            {
                strOriginalInfo += "ORIGTRANSID=";
                strOriginalInfo += _transId;
                strOriginalInfo += "\x1f";
            }
            
            // Example: with only Pan "P" and Amount "100" set, the text is
            // "ORIGPAN=P\x1fORIGAMOUNT=100\x1f", and the trim leaves
            // "ORIGPAN=P\x1fORIGAMOUNT=100". An empty string fails EndsWith and is returned as is.
            if (strOriginalInfo.EndsWith("\x1f"))
            {
                strOriginalInfo = strOriginalInfo.Substring(0, strOriginalInfo.Length - 1);
            }

            return strOriginalInfo;
        }

        /// <summary>
        /// 原始交易的交易日期
        /// </summary>
        public string TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }

        /// <summary>
        /// 原始交易卡号
        /// </summary>
        public string Pan
        {
            get { return _pan; }
            set { _pan = value; }
        }

        /// <summary>
        /// PAN到期日期
        /// </summary>
        public string ExpiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }

        /// <summary>
        /// 原始交易的交易时间
        /// </summary>
        public string TransTime
        {
            get { return _transTime; }
            set { _transTime = value; }
        }

        /// <summary>
        /// 原始交易的结算日期
        /// </summary>
        public string SettlementDate
        {
            get { return _settlementDate; }
            set { _settlementDate = value; }
        }

        /// <summary>
        /// 原始交易的交易类型
        /// </summary>
        public TransType TransactionType
        {
            // The getter re-parses the stored string on every read. If the property was never set,
            // null is what gets passed to Common.ParseStringToTransType.
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// 原始交易的金额
        /// </summary>
        public string Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        /// <summary>
        /// 原始交易的批次号
        /// </summary>
        public string BatchNumber
        {
            get { return _batchNumber; }
            set { _batchNumber = value; }
        }

        /// <summary>
        /// 原始交易的PaymentService2000
        /// </summary>
        public string PaymentService2000
        {
            // MakeOriginal does not read this value; TraceReq.MakeTraceRequestInfo copies it into
            // one of its own positional slots when an Original is passed in.
            get { return _paymentService2000; }
            set { _paymentService2000 = value; }
        }

        /// <summary>
        /// 原始交易的AuthorizationResponse
        /// </summary>
        public string AuthorizationResponse
        {
            // Like PaymentService2000, this is consumed by TraceReq.MakeTraceRequestInfo, which
            // places it in the positional slot right after PaymentService2000.
            get { return _authorizationResponse; }
            set { _authorizationResponse = value; }
        }
    }
}
