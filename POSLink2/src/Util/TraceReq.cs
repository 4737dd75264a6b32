using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 追踪请求数据类
    /// </summary>
    [ComVisible(true)]
    [Guid("C2BBB588-8F3D-44E3-AC19-0B5634440D80")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TraceReq
    {
        /// <summary>
        /// ECR reference number
        /// </summary>
        private string _ecrRefNum;

        /// <summary>
        /// ECR发票号
        /// </summary>
        private string _invoiceNumber;

        /// <summary>
        /// 授权码
        /// </summary>
        private string _authCode;

        /// <summary>
        /// Host reference number
        /// </summary>
        private string _origRefNum;

        /// <summary>
        /// Query by HostTimeStamp
        /// </summary>
        private string _timeStamp;

        /// <summary>
        /// Query by EcrTransID
        /// </summary>
        private string _ecrTransID;

        /// <summary>
        /// Query by OrigEcrRefNum
        /// </summary>
        private string _origEcrRefNum;

        /// <summary>
        /// Query by original trace number
        /// </summary>
        private string _origTraceNum;

        /// <summary>
        /// Query by original transaction identifier
        /// </summary>
        private string _origTransactionIdentifier;

        /// <summary>
        /// All fields start empty, so an unset slot in MakeTraceRequestInfo contributes only its
        /// separator.
        /// </summary>
        public TraceReq()
        {
            _ecrRefNum = "";

            _invoiceNumber = "";

            _authCode = "";

            _origRefNum = "";

            _timeStamp = "";

            _ecrTransID = "";

            _origEcrRefNum = "";

            _origTraceNum = "";

            _origTransactionIdentifier = "";
        }

        /// <summary>
        /// 设置追踪请求信息
        /// </summary>
        /// <param name="original">原始交易</param>
        /// <returns>交易请求信息</returns>
        internal string MakeTraceRequestInfo(Original original = null)
        {
            // Eleven positional values are joined by 0x1F with no tags, in this order: ECR ref,
            // invoice, auth code, original ref, timestamp, ECR trans ID, original ECR ref,
            // PaymentService2000, AuthorizationResponse, original trace number, original
            // transaction identifier.
            var strTraceRequestInfo = "";

            strTraceRequestInfo += _ecrRefNum;
            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _invoiceNumber;
            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _authCode;
            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _origRefNum;
            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _timeStamp;
            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _ecrTransID;
            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _origEcrRefNum;
            strTraceRequestInfo += "\x1f";

            // Slots eight and nine come from the optional Original. Their separators are appended
            // outside the null checks, so without an Original those slots stay empty and the last
            // two values keep positions ten and eleven.
            if (original != null)
            {
                strTraceRequestInfo += original.PaymentService2000;
            }

            strTraceRequestInfo += "\x1f";

            if (original != null)
            {
                strTraceRequestInfo += original.AuthorizationResponse;
            }

            strTraceRequestInfo += "\x1f";

            strTraceRequestInfo += _origTraceNum;
            strTraceRequestInfo += "\x1f";

            // The last value has no separator, so eleven values produce ten separators before
            // cleanup.
            strTraceRequestInfo += _origTransactionIdentifier;

            // For example, with only OrigTraceNum "7" set, the string before cleanup is nine
            // separators, then "7", then one more separator and the empty last slot.
            var strTimes = "";

            strTimes += "\x1f";

            strTraceRequestInfo = Common.RemoveUslessSeparator(strTraceRequestInfo, strTimes);

            return strTraceRequestInfo;
        }

        /// <summary>
        /// ECR reference number
        /// </summary>
        public string EcrRefNum
        {
            get { return _ecrRefNum; }
            set { _ecrRefNum = value; }
        }

        /// <summary>
        /// ECR发票号
        /// </summary>
        public string InvoiceNumber
        {
            get { return _invoiceNumber; }
            set { _invoiceNumber = value; }
        }

        /// <summary>
        /// 授权码
        /// </summary>
        public string AuthCode
        {
            get { return _authCode; }
            set { _authCode = value; }
        }

        /// <summary>
        /// Host reference number
        /// </summary>
        public string OrigRefNum
        {
            get { return _origRefNum; }
            set { _origRefNum = value; }
        }

        /// <summary>
        /// Query by HostTimeStamp
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        /// <summary>
        /// Query by EcrTransID
        /// </summary>
        public string EcrTransID
        {
            get { return _ecrTransID; }
            set { _ecrTransID = value; }
        }

        /// <summary>
        /// Query by OrigEcrRefNum
        /// </summary>
        public string OrigEcrRefNum
        {
            get { return _origEcrRefNum; }
            set { _origEcrRefNum = value; }
        }

        /// <summary>
        /// Query by original trace number
        /// </summary>
        public string OrigTraceNum
        {
            get { return _origTraceNum; }
            set { _origTraceNum = value; }
        }

        /// <summary>
        /// Query by original transaction identifier
        /// </summary>
        public string OrigTransactionIdentifier
        {
            get { return _origTransactionIdentifier; }
            set { _origTransactionIdentifier = value; }
        }
    }
}
