using System;
using System.Runtime.InteropServices;
using System.Text;
using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Report
{
    /// <summary>
    /// With ClassInterfaceType.AutoDual the COM class interface is generated from the public
    /// members in declaration order, so adding or reordering properties changes the layout that
    /// early-bound COM clients see; the Guid fixes the class identity they bind to.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("C99F3B62-90FD-4600-A519-8B11E01DB889")]
    public class LocalDetailReportReq:Request
    {
        /// <summary>
        /// _edcType and _transactionType are not set in the constructor, so they stay null until
        /// their properties are assigned; string concatenation in Pack turns a null into an empty
        /// field.
        /// </summary>
        private string _edcType;
       
        private string _transactionType;
        private string _cardType;
        private string _recordNumber;
        private string _origRefNum;
        
        private string _authCode;
        private string _ecrRefNum;
        private string _globalUid;
        private string _lastTransaction;
        private MultiMerchant _multiMerchant;
        private string _transactionResultType;

        /// <summary>
        /// Every other string field starts as empty text, so an unset value still packs as an empty
        /// slot between separators and later fields do not shift.
        /// </summary>
        public LocalDetailReportReq()
        {
            _recordNumber = "";
            _origRefNum = "";
            _authCode = "";
            _ecrRefNum = "";
            _globalUid = "";
            _lastTransaction = "";
            _cardType = "";
            _transactionResultType = "";
        }

        /// <summary>
        /// Fields carry no names, so each value is identified only by its position after the two
        /// leading literals. Reordering these appends changes the meaning of every later field, and
        /// an empty value still emits its separator.
        /// </summary>
        internal byte[] Pack()
        {
            var ret = "";
            ret += (char)Asc.Stx;
            ret += "R02";
            ret += (char)Asc.Fs;
            ret += "1.62";
            ret += (char) Asc.Fs;
            ret += _edcType;
            ret += (char) Asc.Fs;
            ret += _transactionType;
            ret += (char) Asc.Fs;
            ret += _cardType;
            ret += (char) Asc.Fs;
            ret += _recordNumber;
            ret += (char)Asc.Fs;
            ret += _origRefNum;
            ret += (char) Asc.Fs;
            ret += _authCode;
            ret += (char) Asc.Fs;
            ret += _ecrRefNum;
            ret += (char)Asc.Fs;
            ret += MakeAdditionalInfo();
            ret += (char)Asc.Fs;
            ret += _transactionResultType;
            ret += (char)Asc.Etx;

            // The leading Stx character is dropped before encoding, so the check byte covers
            // everything from the first literal through Etx; the Stx byte is then put back at
            // index 0. Example: a 40-byte encoded message yields a 42-byte buffer with Stx at 0,
            // the message at 1 to 40 and the check byte at 41. Non-ASCII text becomes several
            // UTF-8 bytes, so sizes here are in bytes, not characters.
            var message = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            var lrc = Common.CreateLrc(message);

            var buffer = new byte[message.Length + 2];
            buffer[0] = (byte) Asc.Stx;
            Array.Copy(message, 0, buffer, 1, message.Length);
            buffer[message.Length + 1] = lrc;
            return buffer;
        }
   
        /// <summary>
        /// Builds KEY=value entries, each followed by Asc.Us, in the fixed order GLOBALUID,
        /// LASTTRANSACTION, then the multi-merchant text. A null or empty string leaves its entry
        /// out, and a null _multiMerchant leaves that part out. Example: GlobalUid "abc" alone
        /// gives "GLOBALUID=abc" followed by Us, and that string passes through
        /// Common.RemoveUslessSeparator, whose result is the field Pack writes. With nothing set,
        /// the input to that call is empty text.
        /// </summary>
        private string MakeAdditionalInfo()
        {
            var additionalInfo = "";

            if (!string.IsNullOrEmpty(_globalUid))
            {
                additionalInfo += "GLOBALUID";
                additionalInfo += "=";
                additionalInfo += _globalUid;
                additionalInfo += (char)Asc.Us;
            }
            if (!string.IsNullOrEmpty(_lastTransaction))
            {
                additionalInfo += "LASTTRANSACTION";
                additionalInfo += "=";
                additionalInfo += _lastTransaction;
                additionalInfo += (char)Asc.Us;
            }
            if (_multiMerchant != null)
            {
                additionalInfo += _multiMerchant.MakeMultiMerchant();
                additionalInfo += (char)Asc.Us;
            }

            var removeSeparator = "";
            removeSeparator += (char)Asc.Us;
            additionalInfo = Common.RemoveUslessSeparator(additionalInfo, removeSeparator);
            return additionalInfo;
        }
        
        

        #region Getter/Setter
        /// <summary>
        /// The getter parses the stored code back into an EdcType on each read and the setter
        /// stores the code string, so Pack and the property share one field.
        /// </summary>
        public EdcType EdcType
        {
            get
            { 
                return Common.ParseStringToEdcType(_edcType);
            }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }
       

        public TransType TransactionType
        {
            get
            {
                return Common.ParseStringToTransType(_transactionType);
            }
            set
            {
                _transactionType = Common.ParseTransTypeToString(value);
            }
        }

        public CardType CardType
        {
            get
            {
                return Common.ParseStringToCardType(_cardType);
            }
            set
            {
                _cardType = Common.ParseCardTypeToString(value);
            }
        }

        public string RecordNumber
        {
            get { return _recordNumber; }
            set { _recordNumber = value; }
        }

        public string OrigRefNum
        {
            get { return _origRefNum; }
            set { _origRefNum = value; }
        }

        public string AuthCode
        {
            get { return _authCode; }
            set { _authCode = value; }
        }

        public string EcrRefNum
        {
            get { return _ecrRefNum; }
            set { _ecrRefNum = value; }
        }

        public string GlobalUid
        {
            get { return _globalUid; }
            set { _globalUid = value; }
        }
        public string LastTransaction
        {
            get { return _lastTransaction; }
            set { _lastTransaction = value; }
        }

        /// <summary>
        /// The default is null, which leaves the multi-merchant part out of the additional-info
        /// field.
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// Packed as raw text in the last field, after the additional-info field and before Etx.
        /// </summary>
        public string TransactionResultType
        {
            get { return _transactionResultType; }
            set { _transactionResultType = value; }
        }
        #endregion
    }
}
