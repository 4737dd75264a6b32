/*
 * Holds the card data and EMV results the terminal returns for an input-account request, and
 * parses them from a raw frame. UnPack decodes the bytes as ISO-8859-1, trims the ends of the
 * frame, splits on Common.FS, and walks the fields with a running index that starts at 2. Plain
 * fields are copied; nested fields go to the UnPack of the additional-account, VAS and custom-MAC
 * objects. The additional-info field goes through GetAdditionalInfo, which sets four properties.
 */
using System.Runtime.InteropServices;

using POSLink2.Util;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("A00FAB7B-558C-42F6-9400-01A9E09AEF13")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class InputAccountWithEmvRsp : Response
    {
        #region fields

        private string _entryMode;
        private string _track1Data;
        private string _track2Data;
        private string _track3Data;
        private string _pan;
        private string _maskedPAN;
        private string _barcodeType;
        private string _barcodeData;
        private string _ksn;
        private string _etb;
        private string _contactlessTransactionPath;
        private string _authorizationResult;
        private string _signatureFlag;
        private string _onlinePINFlag;
        private string _emvTlvData;
        private string _encryptedEmvTlvData;
        private string _encryptedSensitiveTlvData;
        private AdditionalAccountRsp _additionalAccountInformation;
        private string _cardHolder;
        private string _cvm;
        private string _txnResult;
        private string _txnPath;
        private VasRsp _vasInformation;
        private string _pinpadType;
        private string _luhnValidationResult;
        private string[] _customEncryptedData;
        private CustomMacDataRsp _customMacData;

        #endregion

        #region public methods

        /// <summary>
        /// The three nested objects are created here because UnPack calls their own UnPack on them
        /// directly. Setting one to null before parsing makes UnPack throw.
        /// </summary>
        public InputAccountWithEmvRsp()
        {
            _additionalAccountInformation = new AdditionalAccountRsp();
            _vasInformation = new VasRsp();
            _customMacData = new CustomMacDataRsp();
        }

        #endregion


        #region properties

        public string EntryMode
        {
            get { return _entryMode; }
            set { _entryMode = value; }
        }

        public string Track1Data
        {
            get { return _track1Data; }
            set { _track1Data = value; }
        }

        public string Track2Data
        {
            get { return _track2Data; }
            set { _track2Data = value; }
        }

        public string Track3Data
        {
            get { return _track3Data; }
            set { _track3Data = value; }
        }

        public string Pan
        {
            get { return _pan; }
            set { _pan = value; }
        }

        public string MaskedPAN
        {
            get { return _maskedPAN; }
            set { _maskedPAN = value; }
        }

        public string BarcodeType
        {
            get { return _barcodeType; }
            set { _barcodeType = value; }
        }

        public string BarcodeData
        {
            get { return _barcodeData; }
            set { _barcodeData = value; }
        }

        public string Ksn
        {
            get { return _ksn; }
            set { _ksn = value; }
        }

        public string Etb
        {
            get { return _etb; }
            set { _etb = value; }
        }

        public string ContactlessTransactionPath
        {
            get { return _contactlessTransactionPath; }
            set { _contactlessTransactionPath = value; }
        }

        public string AuthorizationResult
        {
            get { return _authorizationResult; }
            set { _authorizationResult = value; }
        }

        public string SignatureFlag
        {
            get { return _signatureFlag; }
            set { _signatureFlag = value; }
        }

        public string OnlinePINFlag
        {
            get { return _onlinePINFlag; }
            set { _onlinePINFlag = value; }
        }

        public string EmvTlvData
        {
            get { return _emvTlvData; }
            set { _emvTlvData = value; }
        }

        public string EncryptedEmvTlvData
        {
            get { return _encryptedEmvTlvData; }
            set { _encryptedEmvTlvData = value; }
        }

        public string EncryptedSensitiveTlvData
        {
            get { return _encryptedSensitiveTlvData; }
            set { _encryptedSensitiveTlvData = value; }
        }

        public AdditionalAccountRsp AdditionalAccountInformation
        {
            get { return _additionalAccountInformation; }
            set { _additionalAccountInformation = value; }
        }

        public string CardHolder
        {
            get { return _cardHolder; }
            set { _cardHolder = value; }
        }

        public string Cvm
        {
            get { return _cvm; }
            set { _cvm = value; }
        }

        public string TxnResult
        {
            get { return _txnResult; }
            set { _txnResult = value; }
        }

        public string TxnPath
        {
            get { return _txnPath; }
            set { _txnPath = value; }
        }

        public VasRsp VasInformation
        {
            get { return _vasInformation; }
            set { _vasInformation = value; }
        }

        public string PinpadType
        {
            get { return _pinpadType; }
            set { _pinpadType = value; }
        }

        public string LuhnValidationResult
        {
            get { return _luhnValidationResult; }
            set { _luhnValidationResult = value; }

        }

        /// <summary>
        /// Null when the terminal sent nothing in this field; otherwise it holds the '|'-separated
        /// parts.
        /// </summary>
        public string[] CustomEncryptedData
        {
            get { return _customEncryptedData; }
            set { _customEncryptedData = value; }

        }

        public CustomMacDataRsp CustomMacData
        {
            get { return _customMacData; }
            set { _customMacData = value; }

        }

        #endregion

        #region private methods

        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to one character, so byte and character positions match
            // for the trim below.
            string stringBuffer = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);


            // Below five characters the trim would have a negative length, so the frame is
            // rejected.
            if (stringBuffer.Length < 5)
            {
                return false;
            }

            // Uses the same trimming as the other responses here: three characters off the front
            // and two off the end.
            stringBuffer = stringBuffer.Substring(3, stringBuffer.Length - 5);

            string[] Buffer = Common.FillStringArray(stringBuffer.Split(Common.FS));

            // Each read advances the index by one, so adding or removing a read shifts every later
            // field. As the order stands, the response code sits at 2, the entry mode at 4 and the
            // custom MAC data at 27.
            int index = 2;

            _responseCode = Buffer[index++];
            _responseMessage = Buffer[index++];

            _entryMode = Buffer[index++];

            _track1Data = Buffer[index++];

            _track2Data = Buffer[index++];

            _track3Data = Buffer[index++];

            _pan = Buffer[index++];

            _maskedPAN = Buffer[index++];

            _barcodeType = Buffer[index++];

            _barcodeData = Buffer[index++];

            _ksn = Buffer[index++];

            _etb = Buffer[index++];

            _contactlessTransactionPath = Buffer[index++];

            _authorizationResult = Buffer[index++];

            _signatureFlag = Buffer[index++];

            _onlinePINFlag = Buffer[index++];

            _emvTlvData = Buffer[index++];

            _encryptedEmvTlvData = Buffer[index++];

            _encryptedSensitiveTlvData = Buffer[index++];

            // Nested fields are parsed in place by the objects created in the constructor, not
            // replaced.
            _additionalAccountInformation.UnPack(Buffer[index++]);

            // This field holds several values, and GetAdditionalInfo extracts four of them into
            // separate properties.
            GetAdditionalInfo(Buffer[index++]);

            _vasInformation.UnPack(Buffer[index++]);

            _pinpadType = Buffer[index++];

            _luhnValidationResult = Buffer[index++];

            // An empty field gives null rather than a one-element array. The index advances in
            // both branches, so the custom MAC data stays at the next position. For example, "A|B"
            // gives {"A", "B"}.
            if (string.IsNullOrEmpty(Buffer[index]))
            {
                _customEncryptedData = null;
                index++;
            }
            else
            {
                _customEncryptedData = Buffer[index++].Split('|');
            }

            _customMacData.UnPack(Buffer[index++]);

            return true;
        }

        /// <summary>
        /// Parses the combined additional-info field with AdditionalInfoRspSplit and copies its
        /// cardholder, CVM, transaction result and path into this response; any other parts it
        /// holds are not stored.
        /// </summary>
        private void GetAdditionalInfo(string data)
        {
            var splitData = new AdditionalInfoRspSplit();
            splitData.Unpack(data);

            _cardHolder = splitData.CardHolder;
            _cvm = splitData.Cvm;
            _txnResult = splitData.TxnResult;
            _txnPath = splitData.TxnPath;
        }

        /// <summary>
        /// JSON replies are not parsed, so this returns false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
        #endregion
    }
}
