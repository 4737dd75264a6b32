using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 追踪响应数据类
    /// </summary>
    [ComVisible(true)]
    [Guid("06D0CE4B-0B1A-4603-9D19-62956F93EED8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TraceRsp
    {
        /// <summary>
        /// RefNum
        /// </summary>
        private string _refNum;

        /// <summary>
        /// ECR reference number
        /// </summary>
        private string _ecrRefNum;

        /// <summary>
        /// Time stamp
        /// </summary>
        private string _timeStamp;

        /// <summary>
        /// Invoice number
        /// </summary>
        private string _invoiceNumber;

        /// <summary>
        /// Payment service 2000
        /// </summary>
        private string _paymentService2000;

        /// <summary>
        /// Authorization response
        /// </summary>
        private string _authorizationResponse;

        /// <summary>
        /// EcrTransID
        /// </summary>
        private string _ecrTransID;

        /// <summary>
        /// 交易日期时间
        /// </summary>
        private string _hostTimeStamp;

        public TraceRsp()
        {
        }

        /// <summary>
        /// 解析追踪响应数据
        /// </summary>
        /// <param name="strTraceInfo">追踪响应数据</param>
        /// <returns>操作是否成功</returns>
        internal bool UnPack(string strTraceInfo)
        {
            // Splits the host reply on 0x1F, so a null argument throws NullReferenceException
            // here.
            var strTraceArray = strTraceInfo.Split(new[] { '\x1f' });

            // Indexes 0 through 7 are read below. At least eight entries must be present after
            // Common.FillStringArray, or an IndexOutOfRangeException is thrown.
            strTraceArray = Common.FillStringArray(strTraceArray);

            // Positional order: ref number, ECR ref, timestamp, invoice, PaymentService2000,
            // AuthorizationResponse, ECR trans ID, host timestamp.
            _refNum = strTraceArray[0];

            _ecrRefNum = strTraceArray[1];

            _timeStamp = strTraceArray[2];

            _invoiceNumber = strTraceArray[3];

            _paymentService2000 = strTraceArray[4];

            _authorizationResponse = strTraceArray[5];

            _ecrTransID = strTraceArray[6];

            _hostTimeStamp = strTraceArray[7];

            // Always returns true. A bad reply fails with an exception instead.
            return true;
        }

        /// <summary>
        /// RefNum
        /// </summary>
        public string RefNum
        {
            get { return _refNum; }
            set { _refNum = value; }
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
        /// Time stamp
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        /// <summary>
        /// Invoice number
        /// </summary>
        public string InvoiceNumber
        {
            get { return _invoiceNumber; }
            set { _invoiceNumber = value; }
        }

        /// <summary>
        /// Payment service 2000
        /// </summary>
        public string PaymentService2000
        {
            get { return _paymentService2000; }
            set { _paymentService2000 = value; }
        }

        /// <summary>
        /// Authorization response
        /// </summary>
        public string AuthorizationResponse
        {
            get { return _authorizationResponse; }
            set { _authorizationResponse = value; }
        }

        /// <summary>
        /// EcrTransID
        /// </summary>
        public string EcrTransID
        {
            get { return _ecrTransID; }
            set { _ecrTransID = value; }
        }

        /// <summary>
        /// TimeStamp----由主机给出的时间戳
        /// </summary>
        public string HostTimeStamp
        {
            get { return _hostTimeStamp; }
            set { _hostTimeStamp = value; }
        }
    }
}
