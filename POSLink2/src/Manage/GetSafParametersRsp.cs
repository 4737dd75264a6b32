using System;
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary> Get SAF Parameters </summary>
    [ComVisible(true)]
    [Guid("BB916FB6-F3FC-473E-B628-4C78CF42B2A6")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetSafParametersRsp : Response
    {
        /// <summary>
        /// SAF mode:  0-force online 1-safable
        /// </summary>
        public string SafMode
        {
            get { return _safMode; }
            set { _safMode = value; }
        }

        /// <summary>
        /// Start date time:  YYYYMMDDhhmmss
        /// </summary>
        public string StartDateTime
        {
            get { return _startDateTime; }
            set { _startDateTime = value; }
        }

        /// <summary>
        /// End date time:  YYYYMMDDhhmmss    
        /// </summary>
        public string EndDateTime
        {
            get { return _endDateTime; }
            set { _endDateTime = value; }
        }

        /// <summary>
        /// Duration in days
        /// </summary>
        public string DurationInDays
        {
            get { return _durationInDays; }
            set { _durationInDays = value; }
        }

        /// <summary>
        /// Maximum number of saved transactions
        /// </summary>
        public string MaxNumber
        {
            get { return _maxNumber; }
            set { _maxNumber = value; }
        }

        /// <summary>
        /// The ceiling amount for every reversal and upload
        /// </summary>
        public string TotalCeilingAmount
        {
            get { return _totalCeilingAmount; }
            set { _totalCeilingAmount = value; }
        }

        /// <summary>
        /// Each card type ceiling amount. Each group:CCCCAAAAAAAAAAAA CCCC: Card type, AAAAAAAAAAAA: Ceiling Amount
        /// </summary>
        public string CeilingAmountPerCardType
        {
            get { return _ceilingAmountPerCardType; }
            set { _ceilingAmountPerCardType = value; }
        }

        /// <summary>
        /// Each card type Halo Enable Flag. Each group:CCCCH CCCC: Card type, H: Halo Enable Flag. 
        /// 1-Enable, 0-Disable
        /// </summary>
        public string HaloPerCardType
        {
            get { return _haloPerCardType; }
            set { _haloPerCardType = value; }
        }

        /// <summary>
        /// Upload mode:   1-Online   3-Offline.Only for online 
        /// </summary>
        public string UploadMode
        {
            get { return _uploadMode; }
            set { _uploadMode = value; }
        }

        /// <summary>
        /// Auto upload interval time
        /// </summary>
        public string AutoUploadIntervalTime
        {
            get { return _autoUploadIntervalTime; }
            set { _autoUploadIntervalTime = value; }
        }

        /// <summary>
        /// SAF Confirm Flag: 1-or 0-
        /// </summary>
        public string DeleteSAFConfirmation
        {
            get { return _deleteSAFConfirmation; }
            set { _deleteSAFConfirmation = value; }
        }

        /// <summary>
        /// All null until UnPack runs or a setter is called.
        /// </summary>
        private string _safMode;
        private string _startDateTime;
        private string _endDateTime;
        private string _durationInDays;
        private string _maxNumber;
        private string _totalCeilingAmount;
        private string _ceilingAmountPerCardType;
        private string _haloPerCardType;
        private string _uploadMode;
        private string _autoUploadIntervalTime;
        private string _deleteSAFConfirmation;
        /// <summary></summary>
        public GetSafParametersRsp()
        {
        }

        /// <summary>
        /// Copies fields 4 to 14 by position into string properties. Reordering these lines changes
        /// which property each value lands in.
        /// </summary>
        internal bool UnPack(byte[] buffer)
        {
            string str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (str.Length < 5) return false;
            // Removes three leading and two trailing characters before splitting on the 0x1C field
            // separator.
            str = str.Substring(3, str.Length - 5);
            string[] strArry = str.Split(new[] { '\u001C' });
            strArry = Common.FillStringArray(strArry);
            _responseCode = strArry[2];
            _responseMessage = strArry[3];
            // Values are stored as received text; none are parsed or range-checked here.
            _safMode = strArry[4];
            // Both timestamps keep the 14-digit YYYYMMDDhhmmss layout and are not converted to
            // DateTime.
            _startDateTime = strArry[5];
            _endDateTime = strArry[6];
            _durationInDays = strArry[7];
            _maxNumber = strArry[8];
            _totalCeilingAmount = strArry[9]; /*8bytes ASCII*/
            _ceilingAmountPerCardType = strArry[10]; /* Max:[4bytes Visa CeilingAmount+8bytes Visa Amount] [4bytes master card CeilingAmount+8bytes master card amount]... 16bytes ASCII*/
            // Groups are five characters each, so two card types give a 10-character string.
            _haloPerCardType = strArry[11]; /* Max:[4bytes Visa Card+1bytes Halo] [4bytes master card+1bytes Halo]... 5bytes ASCII*/
            _uploadMode = strArry[12];/*1byte ASCII*/
            _autoUploadIntervalTime = strArry[13]; /*2byte ASCII*/
            // Last field read; anything beyond index 14 is ignored.
            _deleteSAFConfirmation = strArry[14]; /*1byte ASCII*/
            return true;
        }

        /// <summary>
        /// Always returns false; this reply is only read from the 0x1C-separated frame.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
