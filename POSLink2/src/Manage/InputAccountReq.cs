/*
 * Builds the A30 input-account request frame from fourteen positional slots filled from its
 * properties. Pack writes STX, the command and the version, then each slot after a 0x1C separator
 * in a fixed order. It ends with ETX and appends a check byte that Common.CreateLrc computes over
 * everything after STX. The two obsolete properties do not get slots of their own:
 * MakeAdditionalInfo packs them as KEY=value entries into one slot between TransactionType and
 * ContinuousScreen. EdcType and TransactionType are enums on the outside but are stored as the
 * strings Common's conversion methods produce.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Const;


namespace POSLink2.Manage
{
    /// <summary>
    /// InputAccountReq: Input Account(A30) request implementation.
    /// </summary>
    /// 

    [ComVisible(true)]
    [Guid("318665A7-7D43-4A9A-8F1E-1EA330F1F7F8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class InputAccountReq : global::POSLink2.Request
    {


        /// <summary>
        /// MagneticSwipeEntryFlag - OPTIONAL
        /// </summary>
        private String _magneticSwipeEntryFlag;
        /// <summary>
        /// The entry flags and the other String properties are stored and packed exactly as given;
        /// this class does no validation.
        /// </summary>
        public String MagneticSwipeEntryFlag
        {
            get { return _magneticSwipeEntryFlag; }
            set { _magneticSwipeEntryFlag = value; }
        }

        /// <summary>
        /// ManualEntryFlag - OPTIONAL
        /// </summary>
        private String _manualEntryFlag;
        public String ManualEntryFlag
        {
            get { return _manualEntryFlag; }
            set { _manualEntryFlag = value; }
        }
        /// <summary>
        /// ContactlessEntryFlag - OPTIONAL
        /// </summary>
        private String _contactlessEntryFlag;
        public String ContactlessEntryFlag
        {
            get { return _contactlessEntryFlag; }
            set { _contactlessEntryFlag = value; }
        }

        /// <summary>
        /// ScannerEntryFlag - OPTIONAL
        /// </summary>
        private String _scannerEntryFlag;
        public String ScannerEntryFlag
        {
            get { return _scannerEntryFlag; }
            set { _scannerEntryFlag = value; }
        }
        /// <summary>
        /// ExpiryDatePrompt - OPTIONAL
        /// </summary>
        private String _expiryDatePrompt;
        public String ExpiryDatePrompt
        {
            get { return _expiryDatePrompt; }
            set { _expiryDatePrompt = value; }
        }

        /// <summary>
        /// Timeout - OPTIONAL
        /// </summary>
        private String _timeout;
        public String Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// EncryptionFlag - OPTIONAL
        /// </summary>
        private String _encryptionFlag;
        public String EncryptionFlag
        {
            get { return _encryptionFlag; }
            set { _encryptionFlag = value; }
        }
        /// <summary>
        /// KeySlot - OPTIONAL
        /// </summary>
        private String _keySlot;
        public String KeySlot
        {
            get { return _keySlot; }
            set { _keySlot = value; }
        }
        /// <summary>
        /// MinAccountLength - OPTIONAL
        /// </summary>
        private String _minAccountLength;
        public String MinAccountLength
        {
            get { return _minAccountLength; }
            set { _minAccountLength = value; }
        }

        /// <summary>
        /// MaxAccountLength - OPTIONAL
        /// </summary>
        private String _maxAccountLength;
        public String MaxAccountLength
        {
            get { return _maxAccountLength; }
            set { _maxAccountLength = value; }
        }
        /// <summary>
        /// The constructor does not set this field, so it stays null until EdcType is assigned.
        /// String concatenation treats null as empty, so Pack still writes an empty slot.
        /// </summary>
        private String _edcType;
        public EdcType EdcType
        {
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        /// <summary>
        /// TransactionType
        /// </summary>
        private String _transactionType;
        /// <summary>
        /// Same storage rule as EdcType: the enum becomes a string on set and is parsed back on
        /// every get. Until it is set, the field is null and packs as empty.
        /// </summary>
        public TransType TransactionType
        {
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// ContinuousScreen
        /// </summary>
        private String _continuousScreen;
        public String ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }



        /// <summary>
        /// CardType Bitmap
        /// </summary>
        private String _cardTypeBitmap;
        /// <summary>
        /// Marking this Obsolete makes callers get a compiler warning. A non-empty value is still
        /// sent, through MakeAdditionalInfo, as CARDTYPEBITMAP=value.
        /// </summary>
        [Obsolete]
        public String CardTypeBitmap
        {
            get { return _cardTypeBitmap; }
            set { _cardTypeBitmap = value; }
        }

        /// <summary>
        /// AmountLine
        /// </summary>
        private String _amountLine;
        /// <summary>
        /// Also obsolete but still packed: a non-empty value goes out as AMOUNTLINE=value in the
        /// additional-info slot.
        /// </summary>
        [Obsolete]
        public String AmountLine
        {
            get { return _amountLine; }
            set { _amountLine = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public InputAccountReq()
        {
            // Every field set here starts as an empty string, so an untouched request packs empty
            // slots. _edcType and _transactionType are left out and stay null.
            _magneticSwipeEntryFlag = "";
            _manualEntryFlag = "";
            _contactlessEntryFlag = "";
            _scannerEntryFlag = "";
            _expiryDatePrompt = "";
            _timeout = "";
            _encryptionFlag = "";
            _keySlot = "";
            _minAccountLength = "";
            _maxAccountLength = "";
            _cardTypeBitmap = "";
            _amountLine = "";
            _continuousScreen = "";

        }

        /// <summary>
        /// Worked size: with every slot empty, the bytes after STX are "A30" (3), FS (1), "1.62"
        /// (4), fourteen FS and ETX, 23 in all. The returned array is therefore 25 bytes, with the
        /// LRC at index 24.
        /// </summary>
        internal Byte[] Pack()
        {
            String request = "";


            //STX = charcter 0x02
            request += "\x02";

            //[Command] DataType: dataStr
            //Value :A30
            request += "A30";

            // Field Separator FS = 0x1C
            request += "\x1C";

            //[Version] DataType: dataStr
            request += "1.62";

            //FS
            request += "\x1C";

            //magneticSwipeEntryFlag
            request += _magneticSwipeEntryFlag;

            //FS
            request += "\x1C";

            //manualEntryFlag
            request += _manualEntryFlag;

            //FS
            request += "\x1C";

            //contactlessEntryFlag
            request += _contactlessEntryFlag;
            //FS
            request += "\x1C";

            //scannerEntryFlag
            request += _scannerEntryFlag;

            //FS
            request += "\x1C";

            //expiryDatePrompt
            request += _expiryDatePrompt;

            //FS
            request += "\x1C";

            //timeout
            request += _timeout;

            //FS
            request += "\x1C";

            //encryptionFlag
            request += _encryptionFlag;

            //FS
            request += "\x1C";

            //keySlot
            request += _keySlot;

            //FS
            request += "\x1C";

            //minAccountLength
            request += _minAccountLength;

            //FS
            request += "\x1C";

            //maxAccountLength
            request += _maxAccountLength;

            //FS
            request += "\x1C";

            //EdcType
            request += _edcType;

            //FS
            request += "\x1C";

            //TransactionType
            request += _transactionType;

            //FS
            request += "\x1C";

            // This slot is positional. Even when both obsolete values are empty it still takes a
            // slot, leaving two adjacent 0x1C, so ContinuousScreen stays the last field.
            request += MakeAdditionalInfo();

            //FS
            request += "\x1C";

            //continuousScreen
            request += _continuousScreen;

            //ETX = character 0x03
            request += "\x03";


            byte[] dataBytes;
            byte lrc;
            byte[] msg;

            
            // Substring(1, Length - 1) drops the STX character, so the checked bytes run from the
            // command through ETX. Array sizes below come from this UTF-8 byte count, which can
            // exceed the character count when a value holds non-ASCII text.
            dataBytes = System.Text.Encoding.GetEncoding("utf-8").GetBytes(request.Substring(1, request.Length - 1));
            
            //ETX must be included.
            //STX must be excluded.
            lrc = Common.CreateLrc(dataBytes);

            //First index is for STX=0x02 
            msg = new Byte[dataBytes.Length + 2]; 

            // STX goes back in as a raw byte ahead of the copied body, and the final slot is left
            // for the LRC.
            msg[0] = 0x02;
            System.Array.Copy(dataBytes, 0, msg, 1, dataBytes.Length);

            //last index = LRC
            msg[dataBytes.Length + 1] = lrc;


            return msg;
        }

        private String MakeAdditionalInfo()
        {
            String value = "";

            // IsNullOrEmpty means a null or empty value adds nothing; only values that are set
            // become entries.
            if (!string.IsNullOrEmpty(_cardTypeBitmap))
            {
                value += "CARDTYPEBITMAP=";
                value += _cardTypeBitmap;
                value += "\x1F";
            }

            if (!string.IsNullOrEmpty(_amountLine))
            {
                value += "AMOUNTLINE=";
                value += _amountLine;
                value += "\x1F";
            }

            string sep = "";
            sep += "\x1F";

            // Example: CardTypeBitmap "01" with AmountLine empty gives "CARDTYPEBITMAP=01" plus
            // one 0x1F before this call. The call's result is what Pack places in the slot.
            value = Common.RemoveUslessSeparator(value, sep);


            return value;
        }


    }
}
