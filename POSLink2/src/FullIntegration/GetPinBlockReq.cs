using POSLink2.Const;
using POSLink2.Util;
using System;
using System.Text;

namespace POSLink2.FullIntegration
{
    /// <summary>
    /// Get PIN Block
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5925950E-63BB-407E-8E18-29C0B9CC2FE8")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class GetPinBlockReq : Request
    {
        /// <summary>
        /// Every field holds the raw wire text and Pack writes it unchanged into its slot. Values
        /// must already be in the form the terminal expects, such as "00" for AES in
        /// EncryptionType.
        /// </summary>
        private string _accountNumber;
        private string _encryptionType;
        private string _keySlot;
        private string _pinMinLength;
        private string _pinMaxLength;
        private string _nullPinFlag;
        private string _pinAlgorithm;
        private string _timeout;
        /// <summary>
        /// _edcType and _transactionType get no value in the constructor. Appending a null string
        /// with += adds nothing, so these fields go out empty until the enum setters run.
        /// </summary>
        private string _edcType;
        private string _transactionType;
        private string _title;
        private string _pinpadType;
        private string _ksnFlag;
        #region "Properties"
        /// <summary>
        /// Account Number
        /// </summary>
        public string AccountNumber { get => _accountNumber; set => _accountNumber = value; }
        /// <summary>
        /// PIN encryption algorithm. Valid value: 00 – AES, 01 – Triple DES
        /// </summary>
        public string EncryptionType { get => _encryptionType; set => _encryptionType = value; }
        /// <summary>
        /// PIN key slot no
        /// </summary>
        public string KeySlot { get => _keySlot; set => _keySlot = value; }
        /// <summary>
        /// Minimum PIN length allowed,Valid values 0~12
        /// </summary>
        public string PinMinLength { get => _pinMinLength; set => _pinMinLength = value; }
        /// <summary>
        /// Maximum PIN length allowed, Valid values 4~12
        /// </summary>
        public string PinMaxLength { get => _pinMaxLength; set => _pinMaxLength = value; }
        /// <summary>
        /// Explicit null PIN flag. 1 = Null PIN on key 0 (zero) or 0 = No explicit null PIN (requires consumer to press ENT for null PIN)
        /// </summary>
        public string NullPinFlag { get => _nullPinFlag; set => _nullPinFlag = value; }
        /// <summary>
        /// PIN block cipher algorithm. 0 = ECB, 1 = CBC
        /// </summary>
        public string PinAlgorithm { get => _pinAlgorithm; set => _pinAlgorithm = value; }
        /// <summary>
        /// The overall timeout value (in second). 05~70 seconds
        /// </summary>
        public string Timeout { get => _timeout; set => _timeout = value; }
        /// <summary>
        /// EDC Type
        /// </summary>
        public EdcType EdcType { get => Common.ParseStringToEdcType(_edcType); set => _edcType = Common.ParseEdcTypeToString(value); }
        /// <summary>
        /// Transaction Type
        /// </summary>
        public TransType TransactionType { get => Common.ParseStringToTransType(_transactionType); set => _transactionType = Common.ParseTransTypeToString(value); }
        /// <summary>
        /// Title of the screen on Pin pad during the call. E.g. DEBIT  CARD. If transaction type is REFUND, will show REFUND  CARD
        /// </summary>
        public string Title { get => _title; set => _title = value; }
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
        /// Empty strings keep the string properties non-null for COM callers. On the wire an empty
        /// field still keeps its separator, so the positions of later fields never move.
        /// </summary>
        public GetPinBlockReq()
        {
            _accountNumber = "";
            _encryptionType = "";
            _keySlot = "";
            _pinMinLength = "";
            _pinMaxLength = "";
            _nullPinFlag = "";
            _pinAlgorithm = "";
            _timeout = "";
            _title = "";
            _pinpadType = "";
            _ksnFlag = "";
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <returns></returns>
        internal byte[] Pack()
        {
            // Frame: STX, "A28", FS, version "1.62", then thirteen fields in fixed order joined by
            // FS, then ETX and LRC. Meaning comes from position, so fields can't be reordered or
            // left out.
            string strMsg = "";

            strMsg += '\u0002';

            strMsg += "A28";
            strMsg += '\u001C';
            strMsg += "1.62";
            strMsg += '\u001C';
            strMsg += _accountNumber;
            strMsg += '\u001C';
            strMsg += _encryptionType;
            strMsg += '\u001C';
            strMsg += _keySlot;
            strMsg += '\u001C';
            strMsg += _pinMinLength;
            strMsg += '\u001C';
            strMsg += _pinMaxLength;
            strMsg += '\u001C';
            strMsg += _nullPinFlag;
            strMsg += '\u001C';
            strMsg += _pinAlgorithm;
            strMsg += '\u001C';
            strMsg += _timeout;
            strMsg += '\u001C';
            strMsg += _edcType;
            strMsg += '\u001C';
            strMsg += _transactionType;
            strMsg += '\u001C';
            strMsg += _title;
            strMsg += '\u001C';
            strMsg += _pinpadType;
            strMsg += '\u001C';
            strMsg += _ksnFlag;
            // The last field is followed directly by ETX. There is no trailing FS.
            strMsg += '\u0003';
            // Drops the leading STX character, so the LRC covers everything from the command code
            // through ETX. Lengths are UTF-8 byte counts, so a non-ASCII character in Title takes
            // two or more bytes.
            byte[] lrcbuf = Encoding.GetEncoding("utf-8").GetBytes(strMsg.Substring(1, strMsg.Length - 1));

            byte lrc = Common.CreateLrc(lrcbuf);

            // Two extra bytes: STX in front and LRC at the end. For example, 60 encoded bytes give
            // a 62-byte frame.
            byte[] bufArray = new byte[lrcbuf.Length + 2];
            bufArray[0] = 0x02;
            Array.Copy(lrcbuf, 0, bufArray, 1, lrcbuf.Length);
            bufArray[lrcbuf.Length + 1] = lrc;
            return bufArray;
        }
    }
}
