using POSLink2.Util;
using System;
using System.Linq;
using System.Text;

namespace POSLink2.FullIntegration
{
    /// <summary>
    /// Authorize EMV Card
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("3FA099A8-9D78-4EFC-9A39-B52AB3F6D00B")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class AuthorizeCardReq : Request
    {
        private AmountReq _amountInformation;
        private string _merchantDecision;
        private string _pinEncryptionType;
        private string _pinKeySlot;
        private string _pinMinLength;
        private string _pinMaxLength;
        private string _pinBypass;
        private string _pinAlgorithm;
        private TerminalConfiguration _terminalConfiguration;
        private string _tagList;
        private string _timeout;
        private string _continuousScreen;
        private string _pinpadType;
        private string _ksnFlag;

        #region "Properties"
        /// <summary>
        /// Amount 
        /// </summary>
        public AmountReq AmountInformation { get => _amountInformation; set => _amountInformation = value; }
        /// <summary>
        /// Merchant Decision
        /// </summary>
        public string MerchantDecision { get => _merchantDecision; set => _merchantDecision = value; }
        /// <summary>
        /// PIN encryption algorithm. Valid value: 00 – AES, 01 – Triple DES; Leave null if no PIN entry is expected; When empty, the default configured by the POS SDK will be applied.
        /// </summary>
        public string PinEncryptionType { get => _pinEncryptionType; set => _pinEncryptionType = value; }
        /// <summary>
        /// PIN key slot no.; NULL-value if PIN is not required.
        /// </summary>
        public string PinKeySlot { get => _pinKeySlot; set => _pinKeySlot = value; }
        /// <summary>
        /// PIN lengths are sent exactly as given with no range check, and an empty value leaves the
        /// field blank.
        /// </summary>
        public string PinMinLength { get => _pinMinLength; set => _pinMinLength = value; }
        public string PinMaxLength { get => _pinMaxLength; set => _pinMaxLength = value; }
        /// <summary>
        /// On/Off PIN bypass. “Y”, “N” or Null (when no PIN entry is expected); When empty, this function will be decided by the POS.
        /// </summary>
        public string PinBypass { get => _pinBypass; set => _pinBypass = value; }
        /// <summary>
        /// PIN block cipher algorithm. “ECB”, or “CBC” or Null(when no PIN is expected). The default mode is “ECB”‘ if it is left blank.
        /// </summary>
        public string PinAlgorithm { get => _pinAlgorithm; set => _pinAlgorithm = value; }
        /// <summary>
        /// Terminal Configuration
        /// </summary>
        public TerminalConfiguration TerminalConfiguration { get => _terminalConfiguration; set => _terminalConfiguration = value; }
        /// <summary>
        /// The EMV TLV data object to be collected from the card and sent to POS. The format is TAG1TAG2TAG3TAG4…TAGn. For example: “”5F2A9A9B8407”
        /// </summary>
        public string TagList { get => _tagList; set => _tagList = value; }
        /// <summary>
        /// The overall timeout value (in second). Default is 70 seconds so empty string sets the timeout to default
        /// </summary>
        public string Timeout { get => _timeout; set => _timeout = value; }
        /// <summary>
        /// Flag to put terminal still on transaction screen after an EMV transaction is completed. Y = Yes, keep terminal on transaction screen, N (default) = No, terminal to idle screen. Empty string refers to N for Backward Compatibility.
        /// </summary>
        public string ContinuousScreen { get => _continuousScreen; set => _continuousScreen = value; }
        /// <summary>
        /// Customize different Pinpads. “0” – Android, empty – internal Pinpad. “0” – Android (IPP320,IUP210,IUR210 and K11), “1” – Ingenico (DX8000,iCT220), “2” – UPP (A62)
        /// </summary>
        public string PinpadType { get => _pinpadType; set => _pinpadType = value; }
        /// <summary>
        /// 0 = KSN Off (default), 1 = KSN On.  Used to enable the Response with KSN when Entry Mode is “101” or “991”
        /// </summary>
        public string KsnFlag { get => _ksnFlag; set => _ksnFlag = value; }
        #endregion

        /// <summary>
        /// The nested amount and terminal configuration objects are created here, because Pack
        /// calls their builders directly. Assigning null to either property makes Pack throw.
        /// </summary>
        public AuthorizeCardReq()
        {
            _amountInformation = new AmountReq();
            _merchantDecision = "";
            _pinEncryptionType = "";
            _pinKeySlot = "";
            _pinMinLength = "";
            _pinMaxLength = "";
            _pinBypass = "";
            _pinAlgorithm = "";
            _terminalConfiguration = new TerminalConfiguration();
            _tagList = "";
            _timeout = "";
            _continuousScreen = "";
            _pinpadType = "";
            _ksnFlag = "";
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <returns></returns>
        internal byte[] Pack()
        {
            // Fields are fixed by position: A40, version, amount, merchant decision, PIN settings,
            // terminal configuration, tag list, timeout, one empty slot, continuous screen, pinpad
            // type, KSN flag.
            string strMsg = "";

            strMsg += '\u0002';

            strMsg += "A40";
            strMsg += '\u001C';
            strMsg += "1.62";
            strMsg += '\u001C';

            // The amount and terminal configuration are serialized by their own classes into the
            // slot between these separators.
            strMsg += _amountInformation.MakeAmountRequestInfo();
            strMsg += '\u001C';
            strMsg += _merchantDecision;
            strMsg += '\u001C';
            strMsg += _pinEncryptionType;
            strMsg += '\u001C';
            strMsg += _pinKeySlot;
            strMsg += '\u001C';
            strMsg += _pinMinLength;
            strMsg += '\u001C';
            strMsg += _pinMaxLength;
            strMsg += '\u001C';
            strMsg += _pinBypass;
            strMsg += '\u001C';
            strMsg += _pinAlgorithm;
            strMsg += '\u001C';
            strMsg += _terminalConfiguration.MakeTerminalConfiguration();
            strMsg += '\u001C';
            strMsg += _tagList;
            strMsg += '\u001C';
            strMsg += _timeout;
            // Two separators in a row leave an empty field after Timeout. Dropping one would shift
            // ContinuousScreen, PinpadType and KsnFlag into the wrong positions.
            strMsg += '\u001C';
            strMsg += '\u001C';
            strMsg += _continuousScreen;
            strMsg += '\u001C';
            strMsg += _pinpadType;
            strMsg += '\u001C';
            strMsg += _ksnFlag;
            strMsg += '\u0003';
            byte[] lrcbuf = Encoding.GetEncoding("utf-8").GetBytes(strMsg.Substring(1, strMsg.Length - 1));

            byte lrc = Common.CreateLrc(lrcbuf);

            // The final packet is 0x02, the body bytes, then the LRC at the last index, so its
            // length is body plus 2.
            byte[] bufArray = new byte[lrcbuf.Length + 2];
            bufArray[0] = 0x02;
            Array.Copy(lrcbuf, 0, bufArray, 1, lrcbuf.Length);
            bufArray[lrcbuf.Length + 1] = lrc;
            return bufArray;
        }
    }
}
