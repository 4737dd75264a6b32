/*
 * Builds the request that asks the terminal to read a card through the enabled entry methods, and
 * serializes it to bytes. Callers set properties, then Pack writes STX and two fixed text values,
 * every field in a fixed order each preceded by Common.FS, and then ETX. The nested amount,
 * prompts, terminal-configuration and custom-MAC objects render their own sub-strings, and two
 * helpers render the additional-info and custom-data fields. The text is UTF-8 encoded, an LRC is
 * computed over everything except STX, and the LRC is appended after ETX.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("2C808CA1-7FF5-4E82-A3CA-56DC0BEE64A2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class InputAccountWithEmvReq : Request
    {
        #region fields

        private string _edcType;
        private string _transactionType;
        private AmountReq _amountInformation;
        private string _magneticSwipeEntryFlag;
        private string _manualEntryFlag;
        private string _contactlessEntryFlag;
        private string _contactEMVEntryFlag;
        private string _fallbackSwipeEntryFlag;
        private string _laserScannerFlag;
        private string _frontCameraFlag;
        private string _rearCameraFlag;
        private AdditionalPrompts _additionalPrompts;
        private string _encryptionFlag;
        private string _keySlot;
        private string _paddingChar;
        private string _trackDataSentinel;
        private string _minAccountLength;
        private string _maxAccountLength;
        private TerminalConfiguration _terminalConfiguration;
        private string _tagList;
        private string _timeout;
        private string _statusReportFlag;
        private string _continuousScreen;
        private string _fallbackInsertEntryFlag;
        private string _ksnFlag;
        private string[] _customData;
        private string _fallbackToManualEntryFlag;
        private CustomMacInfoReq _customMacInformation;
        private string _cardTypeBitmap;
        private string _amountLine;

        #endregion

        #region public methods

        /// <summary>
        /// Most string fields start empty, and the nested objects are created so Pack can call
        /// their render methods. _edcType, _transactionType and _statusReportFlag stay null, which
        /// string concatenation writes as empty text. CustomData starts null, which MakeCustomData
        /// turns into an empty field.
        /// </summary>
        public InputAccountWithEmvReq()
        {
            _amountInformation = new AmountReq();
            _magneticSwipeEntryFlag = "";
            _manualEntryFlag = "";
            _contactlessEntryFlag = "";
            _contactEMVEntryFlag = "";
            _fallbackSwipeEntryFlag = "";
            _laserScannerFlag = "";
            _frontCameraFlag = "";
            _rearCameraFlag = "";
            _additionalPrompts = new AdditionalPrompts();
            _encryptionFlag = "";
            _keySlot = "";
            _paddingChar = "";
            _trackDataSentinel = "";
            _minAccountLength = "";
            _maxAccountLength = "";
            _terminalConfiguration = new TerminalConfiguration();
            _tagList = "";
            _timeout = "";
            _cardTypeBitmap = "";
            _amountLine = "";
            _continuousScreen = "";
            _fallbackInsertEntryFlag = "";
            _ksnFlag = "";
            _customData = null;
            _fallbackToManualEntryFlag = "";
            _customMacInformation = new CustomMacInfoReq();
        }

        #endregion

        #region properties

        /// <summary>
        /// Stored as its wire string. The getter and setter convert through Common's EdcType
        /// helpers, so only the string form reaches Pack.
        /// </summary>
        public EdcType EdcType
        {
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }

        }

        /// <summary>
        /// Uses the same conversion pattern as EdcType, with Common's TransType helpers.
        /// </summary>
        public TransType TransactionType
        {
            get { return Common.ParseStringToTransType(_transactionType); }
            set
            {
                _transactionType = Common.ParseTransTypeToString(value);
            }

        }

        /// <summary>
        /// Pack calls MakeAmountRequestInfo on this object without a null check, so assigning null
        /// makes Pack throw.
        /// </summary>
        public AmountReq AmountInformation
        {
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        public string MagneticSwipeEntryFlag
        {
            get { return _magneticSwipeEntryFlag; }
            set { _magneticSwipeEntryFlag = value; }
        }

        public string ManualEntryFlag
        {
            get { return _manualEntryFlag; }
            set { _manualEntryFlag = value; }
        }

        public string ContactlessEntryFlag
        {
            get { return _contactlessEntryFlag; }
            set { _contactlessEntryFlag = value; }
        }

        public string ContactEMVEntryFlag
        {
            get { return _contactEMVEntryFlag; }
            set { _contactEMVEntryFlag = value; }
        }

        public string FallbackSwipeEntryFlag
        {
            get { return _fallbackSwipeEntryFlag; }
            set { _fallbackSwipeEntryFlag = value; }
        }

        public string LaserScannerFlag
        {
            get { return _laserScannerFlag; }
            set { _laserScannerFlag = value; }
        }

        public string FrontCameraFlag
        {
            get { return _frontCameraFlag; }
            set { _frontCameraFlag = value; }
        }

        public string RearCameraFlag
        {
            get { return _rearCameraFlag; }
            set { _rearCameraFlag = value; }
        }

        /// <summary>
        /// Rendered by MakeAdditionalPrompts in Pack without a null check, so it must not be null.
        /// </summary>
        public AdditionalPrompts AdditionalPrompts
        {
            get { return _additionalPrompts; }
            set { _additionalPrompts = value; }
        }

        public string EncryptionFlag
        {
            get { return _encryptionFlag; }
            set { _encryptionFlag = value; }
        }

        public string KeySlot
        {
            get { return _keySlot; }
            set { _keySlot = value; }
        }

        public string PaddingChar
        {
            get { return _paddingChar; }
            set { _paddingChar = value; }
        }

        public string TrackDataSentinel
        {
            get { return _trackDataSentinel; }
            set { _trackDataSentinel = value; }
        }

        public string MinAccountLength
        {
            get { return _minAccountLength; }
            set { _minAccountLength = value; }
        }
        public string MaxAccountLength
        {
            get { return _maxAccountLength; }
            set { _maxAccountLength = value; }
        }

        /// <summary>
        /// Rendered by MakeTerminalConfiguration in Pack without a null check, so it must not be
        /// null.
        /// </summary>
        public TerminalConfiguration TerminalConfiguration
        {
            get { return _terminalConfiguration; }
            set { _terminalConfiguration = value; }
        }

        public string TagList
        {
            get { return _tagList; }
            set { _tagList = value; }
        }

        public string Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public string StatusReportFlag
        {
            get { return _statusReportFlag; }
            set { _statusReportFlag = value; }
        }

        public string ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }

        public string FallbackInsertEntryFlag
        {
            get { return _fallbackInsertEntryFlag; }
            set { _fallbackInsertEntryFlag = value; }
        }

        public string KsnFlag
        {
            get { return _ksnFlag; }
            set { _ksnFlag = value; }
        }

        /// <summary>
        /// Each element becomes one entry of the custom-data field, joined with '|' by
        /// MakeCustomData.
        /// </summary>
        public string[] CustomData
        {
            get { return _customData; }
            set { _customData = value; }
        }

        public string FallbackToManualEntryFlag
        {
            get { return _fallbackToManualEntryFlag; }
            set { _fallbackToManualEntryFlag = value; }
        }

        /// <summary>
        /// Unlike the other nested objects, Pack tolerates null here and leaves the last field
        /// empty.
        /// </summary>
        public CustomMacInfoReq CustomMacInformation 
        { 
            get { return _customMacInformation; } 
            set { _customMacInformation = value; }
        }

        /// <summary>
        /// Marked obsolete but still sent: a non-empty value is written into the additional-info
        /// field as CARDTYPEBITMAP=.
        /// </summary>
        [Obsolete]
        public string CardTypeBitmap
        {
            get { return _cardTypeBitmap; }
            set { _cardTypeBitmap = value; }
        }
        
        /// <summary>
        /// Also obsolete and still sent, as AMOUNTLINE= inside the additional-info field.
        /// </summary>
        [Obsolete]
        public string AmountLine
        {
            get { return _amountLine; }
            set { _amountLine = value; }
        }
        #endregion


        #region private methods

        /// <summary>
        /// The fields are positional, so the order of the appends below is the wire order. An empty
        /// value still emits its FS, so later fields keep their positions.
        /// </summary>
        internal byte[] Pack()
        {
            string dataBufferString = "";

            dataBufferString += Common.STX;
            // Fixed literal text written ahead of the data fields, first the command and then,
            // after FS, the second value.
            dataBufferString += "A50";

            dataBufferString += Common.FS;
            dataBufferString += "1.62";
            
            dataBufferString += Common.FS;
            dataBufferString += _edcType;
            
            dataBufferString += Common.FS;
            dataBufferString += _transactionType;
            
            dataBufferString += Common.FS;
            // The amount object renders its own string, which fills a single field.
            dataBufferString += _amountInformation.MakeAmountRequestInfo();

            dataBufferString += Common.FS;
            dataBufferString += _magneticSwipeEntryFlag;

            dataBufferString += Common.FS;
            dataBufferString += _manualEntryFlag;

            dataBufferString += Common.FS;
            dataBufferString += _contactlessEntryFlag;

            dataBufferString += Common.FS;
            dataBufferString += _contactEMVEntryFlag;

            dataBufferString += Common.FS;
            dataBufferString += _fallbackSwipeEntryFlag;

            dataBufferString += Common.FS;
            dataBufferString += _laserScannerFlag;

            dataBufferString += Common.FS;
            dataBufferString += _frontCameraFlag;

            dataBufferString += Common.FS;
            dataBufferString += _rearCameraFlag;

            dataBufferString += Common.FS;
            dataBufferString += _additionalPrompts.MakeAdditionalPrompts();

            dataBufferString += Common.FS;
            dataBufferString += _encryptionFlag;

            dataBufferString += Common.FS;
            dataBufferString += _keySlot;

            dataBufferString += Common.FS;
            dataBufferString += _paddingChar;

            dataBufferString += Common.FS;
            dataBufferString += _trackDataSentinel;

            dataBufferString += Common.FS;
            dataBufferString += _minAccountLength;

            dataBufferString += Common.FS;
            dataBufferString += _maxAccountLength;
            
            dataBufferString += Common.FS;
            dataBufferString += _terminalConfiguration.MakeTerminalConfiguration();
            
            dataBufferString += Common.FS;
            dataBufferString += _tagList;
            
            dataBufferString += Common.FS;
            dataBufferString += _timeout;
            
            dataBufferString += Common.FS;
            // The additional-information field comes from MakeAdditionalInfo, which draws only on
            // the two obsolete properties.
            dataBufferString += MakeAdditionalInfo();
            
            dataBufferString += Common.FS;
            dataBufferString += _continuousScreen;
            
            dataBufferString += Common.FS;
            dataBufferString += _fallbackInsertEntryFlag;
            
            dataBufferString += Common.FS;
            dataBufferString += _ksnFlag;
            
            dataBufferString += Common.FS;
            // This empty placeholder keeps the following fields at their positions.
            dataBufferString += ""; // Reserved for future use : S1
            
            dataBufferString += Common.FS;
            dataBufferString += MakeCustomData();
            
            dataBufferString += Common.FS;
            dataBufferString += _fallbackToManualEntryFlag;
            
            dataBufferString += Common.FS;
            // The FS above is written even when the MAC object is null, so the field count does
            // not depend on it.
            if(_customMacInformation != null)
            {
                dataBufferString += _customMacInformation.MakeCustomMacInfo();
            }

            dataBufferString += Common.ETX;

            //
            // Calculate LRC & Return byte array Request
            //
            var byteBuffer = Encoding.GetEncoding("utf-8").GetBytes(dataBufferString.Substring(1, dataBufferString.Length - 1));
            // The text is UTF-8 encoded without its leading STX, so the LRC covers the command
            // through ETX but not STX.
            byte lrc = Common.CreateLrc(byteBuffer);

            // Two extra bytes are added, STX in front and the LRC at the end; a 30-byte body gives
            // a 32-byte array.
            var retArray = new byte[byteBuffer.Length + 2];

            // Puts STX back as a raw byte in front of the encoded body.
            retArray[0] = Convert.ToByte(Common.STX);
            Array.Copy(byteBuffer, 0, retArray, 1, byteBuffer.Length);
            // The LRC goes in the last slot, right after the encoded ETX.
            retArray[byteBuffer.Length + 1] = lrc;

            return retArray;

        }

        /// <summary>
        /// Builds key=value pairs, each followed by Common.DeviceSEP, for the card-type bitmap and
        /// amount line, skipping null or empty values. It then returns what
        /// Common.RemoveUslessSeparator makes of that text, given the separator. For example, with
        /// only AmountLine set to X, the text is AMOUNTLINE=X plus the separator before that call.
        /// </summary>
        private string MakeAdditionalInfo()
        {
            var additionalInfo = "";

            if (!string.IsNullOrEmpty(_cardTypeBitmap))
            {
                additionalInfo += "CARDTYPEBITMAP=";
                additionalInfo += _cardTypeBitmap;
                additionalInfo += Common.DeviceSEP;
            }

            if (!string.IsNullOrEmpty(_amountLine))
            {
                additionalInfo += "AMOUNTLINE=";
                additionalInfo += _amountLine;
                additionalInfo += Common.DeviceSEP;
            }

            // Turns DeviceSEP into a string so it can be passed as the separator argument.
            var unpackString = "";
            unpackString += Common.DeviceSEP;
            additionalInfo = Common.RemoveUslessSeparator(additionalInfo, unpackString);

            return additionalInfo;
        }

        /// <summary>
        /// Joins the custom-data entries with '|', and a null or zero-length array gives an empty
        /// field. For example, {"A","B"} becomes A|B.
        /// </summary>
        private string MakeCustomData()
        {
            string customData = "";

            if(_customData != null && _customData.Length > 0)
            {
                customData = string.Join("|", _customData);
            }

            return customData;
        }

        #endregion
    }
}
