using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Batch
{
    /// <summary>
    /// COM clients bind through this Guid and the AutoDual class interface, whose members follow
    /// declaration order; changing the Guid or reordering or renaming public members breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("6B27F76B-80D3-417A-9C0C-FA3AEE897E0B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BatchCloseRsp : Response
    {
        /// <summary>
        /// Every value is kept as the raw text of its packet field. Nothing is parsed to a number,
        /// so empty or non-numeric text passes through unchanged.
        /// </summary>
        private HostRsp _hostInformation;
        private string _totalCount;
        private string _totalAmount;
        private string _timeStamp;
        private string _tid;
        private string _mid;
        private Util.MultiMerchant _multiMerchant;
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
        /// Total number of settled, non-offline transactions
        /// </summary>
        public string TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; }
        }
        /// <summary>
        /// A numeric string with the sum of all settled, non-offline 
        /// transaction amounts
        /// </summary>
        public string TotalAmount
        {
            get { return _totalAmount; }
            set { _totalAmount = value; }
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
        /// Multi-Merchant processing results
        /// </summary>
        public Util.MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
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
        /// Initial the BatchCloseRsp parameter
        /// </summary>
        public BatchCloseRsp()
        {
            // Host and TOR holders are created here because UnPack fills them in place. Setting
            // either property to null before UnPack makes it throw.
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
            // A packet shorter than five chars has no room for the header and tail; exactly five
            // leaves an empty body.
            if (strSepRec.Length < 5)
            {
                return false;
            }
            //Remove the packet header and packet tail
            strSepRec = strSepRec.Substring(3, strSepRec.Length - 5);
            string[] strArray;
            // For a 12-char packet the body is chars 3 to 9 (12 - 5 = 7 chars). Fields are split
            // on FS, and indexes 0 and 1 are never read.
            strArray = Common.FillStringArray(strSepRec.Split(Convert.ToChar(Common.FS)));
            //Read all fields of the packet in turn 
            _responseCode = strArray[2];
            _responseMessage = strArray[3];
            _hostInformation.UnPack(strArray[4]);
            _totalCount = strArray[5];
            _totalAmount = strArray[6];
            _timeStamp = strArray[7];
            _tid = strArray[8];
            _mid = strArray[9];
            // Field 10 packs several sub-values. They are split by AdditionalInfoRspSplit and then
            // assigned to the matching properties, including MultiMerchant.
            AdditionalInfoRspSplit addInfo = new AdditionalInfoRspSplit();
            addInfo.Unpack(strArray[10]);
            _failedTransNO = addInfo.FailedTransNO;
            _failedCount = addInfo.FailedCount;
            _safFailedCount = addInfo.SafFailedCount;
            _safFailedTotal = addInfo.SafFailedTotal;
            //MultiMerchant
            _multiMerchant = addInfo.MultiMerchant;            
            //TOR
            _torInformation.UnPack(strArray[11]);

            // The length check above is the only path to false.
            return true;
        }

        /// <summary>
        /// Only the FS-delimited form is read for this response; the JSON path always returns
        /// false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
