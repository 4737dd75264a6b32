using System;
using System.Text;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of InputAccount command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("1A4AA919-8F5E-41F7-A435-2178385E1DB0")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class InputAccountRsp : Response
    {
        private string _entryMode;
        private string _track1Data;
        private string _track2Data;
        private string _track3Data;
        private string _pan;
        private string _expiryDate;
        private string _qrCode;
        private string _ksn;
        private string _cardHolder;
        #region "Properties"
        /// <summary>
        /// Entry Mode
        /// </summary>
        public string EntryMode { get => _entryMode; set => _entryMode = value; }
        /// <summary>
        /// Encrypted Track 1 data
        /// </summary>
        public string Track1Data { get => _track1Data; set => _track1Data = value; }
        /// <summary>
        /// Encrypted Track 2 data
        /// </summary>
        public string Track2Data { get => _track2Data; set => _track2Data = value; }
        /// <summary>
        /// Encrypted Track 3 data
        /// </summary>
        public string Track3Data { get => _track3Data; set => _track3Data = value; }
        /// <summary>
        /// Primary Account Number
        /// </summary>
        public string Pan { get => _pan; set => _pan = value; }
        /// <summary>
        /// Expiry Date in YYMM
        /// </summary>
        public string ExpiryDate { get => _expiryDate; set => _expiryDate = value; }
        /// <summary>
        /// QR Code
        /// </summary>
        public string QrCode { get => _qrCode; set => _qrCode = value; }
        /// <summary>
        /// Key serial Number
        /// </summary>
        public string Ksn { get => _ksn; set => _ksn = value; }
        /// <summary>
        /// Cardholder name, LOG V
        /// </summary>
        public string CardHolder { get => _cardHolder; set => _cardHolder = value; }
        #endregion
        public InputAccountRsp()
        {
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps every byte to exactly one char, so string positions match byte
            // positions in the frame.
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // Drops 3 leading and 2 trailing chars. For example, a 20-char frame keeps 15 chars
            // starting at index 3. A 5-char frame leaves an empty string; anything shorter would
            // give Substring a negative length, which is why the check above is needed.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            // Fields are taken by fixed position after splitting on FS (0x1C). Indexes up to 12
            // are read, so the array must hold at least 13 entries.
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            _entryMode = strAry[4];
            _track1Data = strAry[5];
            _track2Data = strAry[6];
            _track3Data = strAry[7];
            _pan = strAry[8];
            _expiryDate = strAry[9];
            _qrCode = strAry[10];
            _ksn = strAry[11];
            AdditionalInfoRspSplit split = new AdditionalInfoRspSplit();
            // Field 12 is the additional-information block; only the cardholder name is kept from
            // it.
            split.Unpack(strAry[12]);
            _cardHolder = split.CardHolder;
            return true;
        }

        /// <summary>
        /// JSON is not handled for this response, so this always reports failure.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }

    }
}
