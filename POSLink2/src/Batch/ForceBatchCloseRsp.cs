using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Batch
{
    /// <summary>
    /// The Guid and the AutoDual member order are part of the COM contract; changing either breaks
    /// clients built against this class.
    /// </summary>
    [ComVisible(true)]
    [Guid("08E8C415-8B2F-4C59-8F2F-822B7D00A537")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ForceBatchCloseRsp : Response
    {
        private HostRsp _hostInformation;
        /// <summary>
        /// Line number and message are kept as raw packet text, with no parsing or validation.
        /// </summary>
        private string _lineNumber;
        private string _linesMessage;
        private string _timeStamp;
        private string _tid;
        private string _mid;
        private string _failedTransNO;
        private string _failedCount;
        private string _safFailedCount;
        private string _safFailedTotal;
        private Util.TorRsp _torInformation;

        #region Properties
        /// <summary>
        /// Host information
        /// </summary>
        public HostRsp HostInformation
        {
            get { return _hostInformation; }
            set { _hostInformation = value; }
        }
        /// <summary>
        /// Line Number of Main Out program(only if EDC issues)
        /// </summary>
        public string LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }
        /// <summary>
        /// Last message displayed on EDC screen(only if EDC issues)
        /// </summary>
        public string LinesMessage
        {
            get { return _linesMessage; }
            set { _linesMessage = value; }
        }
        /// <summary>
        /// The total number of records and amount sent in the reply prior to host
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        /// <summary>
        /// Terminal Identification
        /// </summary>
        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// Merchant Identification
        /// </summary>
        public string Mid
        {
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// For problem transactions, this shows where the error occurred
        /// </summary>
        public string FailedTransNO
        {
            get { return _failedTransNO; }
            set { _failedTransNO = value; }
        }
        /// <summary>
        /// Sum of the dollar amounts that failed to upload
        /// </summary>
        public string FailedCount
        {
            get { return _failedCount; }
            set { _failedCount = value; }
        }
        /// <summary>
        /// Number of records in the .IKC (SAF) file that failed
        /// </summary>
        public string SafFailedCount
        {
            get { return _safFailedCount; }
            set { _safFailedCount = value; }
        }
        /// <summary>
        /// Sum in cents from all records in the .IKC (SAF) file that failed
        /// </summary>
        public string SafFailedTotal
        {
            get { return _safFailedTotal; }
            set { _safFailedTotal = value; }
        }
        /// <summary>
        /// TOR information
        /// </summary>
        public Util.TorRsp TorInformation
        {
            get { return _torInformation; }
            set { _torInformation = value; }
        }
        #endregion
        /// <summary>
        /// Initial the ForceBatchCloseRsp parameter
        /// </summary>
        public ForceBatchCloseRsp()
        {
            // UnPack writes into these holders rather than replacing them, so neither property may
            // be null when it runs.
            _hostInformation = new HostRsp();
            _torInformation = new Util.TorRsp();
        }
        /// <summary>
        /// Building the data decompression method
        /// </summary>
        /// <param name="buffer">Response packets to be interpreted</param>
        /// <returns>Returns true if parsing succeeds, or false</returns>
        internal bool UnPack(byte[] buffer)
        {
            string strSepRec = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Under five chars the header and tail cannot be removed, and Substring would throw on
            // a negative length.
            if (strSepRec.Length < 5)
            {
                return false;
            }
            //Remove the packet header and packet tail
            strSepRec = strSepRec.Substring(3, strSepRec.Length - 5);
            string[] strArray;
            // ISO-8859-1 keeps one char per byte. A 20-char packet gives a 15-char body from char
            // 3, split on FS.
            strArray = Common.FillStringArray(strSepRec.Split(Convert.ToChar(Common.FS)));
            //Read all fields of the packet in turn 
            _responseCode = strArray[2];
            _responseMessage = strArray[3];
            _hostInformation.UnPack(strArray[4]);
            _lineNumber = strArray[5];
            _linesMessage = strArray[6];
            _timeStamp = strArray[7];
            _tid = strArray[8];
            _mid = strArray[9];
            // Only the four failure values are taken from field 10 here. MultiMerchant is not part
            // of this response.
            AdditionalInfoRspSplit addInfo = new AdditionalInfoRspSplit();
            addInfo.Unpack(strArray[10]);
            _failedTransNO = addInfo.FailedTransNO;
            _failedCount = addInfo.FailedCount;
            _safFailedCount = addInfo.SafFailedCount;
            _safFailedTotal = addInfo.SafFailedTotal;
            //TOR
            _torInformation.UnPack(strArray[11]);
            return true;
        }

        /// <summary>
        /// This response is read only in the FS-delimited form; the JSON path always returns false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
