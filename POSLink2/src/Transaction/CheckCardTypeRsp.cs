using POSLink2.Const;
using POSLink2.Util;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Transaction
{
    /// <summary>
    /// Response message parameter of CheckCardType API
    /// </summary>
    [ComVisible(true)]
    [Guid("990FCA59-E1AE-4F9F-8196-13A7197B057C")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [System.Obsolete]
    public class CheckCardTypeRsp : Response
    {
        private string _edcType;
        private string _maskedPAN;
        private string _track1Data;
        private string _track2Data;
        private string _track3Data;

        /// <summary>
        /// Init parameter of this class
        /// </summary>
        public CheckCardTypeRsp()
        {
            _edcType = string.Empty;
            _maskedPAN = string.Empty;
            _track1Data = string.Empty;
            _track2Data = string.Empty;
            _track3Data = string.Empty;
        }

        /// <summary>
        /// 依照POSLink Protocol將byte array 轉成 Response parameter
        /// Unpack the response byte array to Response parameters
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one character, so msg.Length equals
            // buffer.Length and string indexes match byte offsets.
            string msg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Below 5 bytes there is not enough to cut the 3 leading and 2 trailing bytes removed
            // below, and Substring would throw.
            if(msg.Length < 5)
            {
                return false;
            }
            // Keeps indexes 3 through Length-3. Example: a 12-byte buffer leaves the 7 characters
            // at indexes 3..9. A 5-byte buffer leaves an empty string.
            msg = msg.Substring(3, msg.Length - 5);
            // Entries 0 and 1 are not read. Indexes up to 8 are read, so the array must hold at
            // least 9 entries or an IndexOutOfRangeException is thrown.
            string[] splitdata = Common.FillStringArray(msg.Split('\u001C'));
            // Positions are fixed: 2 response code, 3 message, 4 EDC type, 5 masked PAN, 6 to 8
            // tracks 1 to 3.
            _responseCode = splitdata[2].ToString();
            _responseMessage = splitdata[3].ToString();
            _edcType = splitdata[4].ToString();
            _maskedPAN = splitdata[5].ToString();
            _track1Data = splitdata[6].ToString();
            _track2Data = splitdata[7].ToString();
            _track3Data = splitdata[8].ToString();
            return true;
        }

        /// <summary>
        /// Does not support response in JSON format.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal override bool UnPackJson(byte[] buffer)
        {
            // Always false, so this response can only be read through UnPack.
            return false;
        }

        /// <summary>
        /// EDC type. <see cref="Const.EdcType"/>
        /// </summary>
        public EdcType EdcType
        {
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        /// <summary>
        /// Masked on for EMV, Masked PAN for EMV fallback.
        /// </summary>
        public string MaskedPAN 
        {
            get { return _maskedPAN; }
            set { _maskedPAN = value; }
        }

        /// <summary>
        /// Track 1 information. Only for fallback swiping.
        /// </summary>
        public string Track1Data
        {
            get { return _track1Data; }
            set { _track1Data = value; }
        }

        /// <summary>
        /// Track 2 information. Normal swiping or fallback swiping.
        /// </summary>
        public string Track2Data
        {
            get { return _track2Data; }
            set { _track2Data = value; }
        }

        /// <summary>
        ///  Track 3 information. Normal swiping or fallback swiping.
        /// </summary>
        public string Track3Data
        {
            get { return _track3Data; }
            set { _track3Data = value; }
        }
    }
}
