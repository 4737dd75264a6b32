using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Batch
{
    /// <summary>
    /// The Guid and the AutoDual member order define the COM interface, so changing either breaks
    /// existing clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("CD8E4B01-E43A-48D2-A769-529E55A99F39")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SafUploadRsp : Response
    {
        /// <summary>
        /// All SAF counts and amounts are kept as the text received, not as numbers.
        /// </summary>
        private string _safTotalCount;
        private string _safTotalAmount;
        private string _timeStamp;
        private string _safUploadedCount;
        private string _safUploadedAmount;
        private string _safFailedCount;
        private string _safFailedTotal;
        private Util.TorRsp _torInformation;

        #region Properties
        /// <summary>
        /// Number of SAF transactions uploaded
        /// </summary>
        public string SafTotalCount
        {
            get { return _safTotalCount; }
            set { _safTotalCount = value; }
        }
        /// <summary>
        /// Total amount of SAF transactions uploaded
        /// </summary>
        public string SafTotalAmount
        {
            get { return _safTotalAmount; }
            set { _safTotalAmount = value; }
        }
        /// <summary>
        /// The total number of records and amount sent in the reply prior to host.
        /// </summary>
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        /// <summary>
        /// SAF Total count-SAF Failed Count = Saf Uploaded amount
        /// </summary>
        public string SafUploadedCount
        {
            get { return _safUploadedCount; }
            set { _safUploadedCount = value; }
        }
        /// <summary>
        /// Saf total amount-Saf Failed Total = Saf uploaded amount
        /// </summary>
        public string SafUploadedAmount
        {
            get { return _safUploadedAmount; }
            set { _safUploadedAmount = value; }
        }
        /// <summary>
        /// Number of records in the ikc file that failed
        /// </summary>
        public string SafFailedCount
        {
            get { return _safFailedCount; }
            set { _safFailedCount = value; }
        }
        /// <summary>
        /// Sum in cents from all records in the ikc file that failed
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
        /// Initial the SafUploadRsp parameter
        /// </summary>
        public SafUploadRsp()
        {
            // TOR is filled in place by UnPack, so TorInformation must not be null when parsing.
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
            // Fewer than five chars cannot hold the header and tail, and Substring would throw on
            // a negative length.
            if (strSepRec.Length < 5)
            {
                return false;
            }

            //Remove the packet header and packet tail
            strSepRec = strSepRec.Substring(3, strSepRec.Length - 5);
            string[] strArray;
            // ISO-8859-1 maps one byte to one char. A 30-char packet keeps 25 body chars from char
            // 3.
            strArray = Common.FillStringArray(strSepRec.Split(Convert.ToChar(Common.FS)));
            //Read all fields of the packet in turn 
            _responseCode = strArray[2];
            _responseMessage = strArray[3];
            _safTotalCount = strArray[4];
            _safTotalAmount = strArray[5];
            _timeStamp = strArray[6];
            // Uploaded count and amount are taken as sent. For a total of 5 and 2 failed, the
            // packet itself must say 3, because nothing here subtracts or checks.
            _safUploadedCount = strArray[7];
            _safUploadedAmount = strArray[8];
            _safFailedCount = strArray[9];
            _safFailedTotal = strArray[10];
            //TOR
            _torInformation.UnPack(strArray[11]);
            return true;
        }

        /// <summary>
        /// The JSON path always returns false for this response.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
