using POSLink2.Constants;
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// Hardware configuration bitmap.
    /// This bitmap lets the calling system know the hardware configuration of specific POSLink enabled peripherals. 
    /// </summary>
    [ComVisible(true)]
    [Guid("C696BBE9-99BA-4598-AA92-F86C0E855474")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class HardwareConfigurationBitmap
    {
        /// <summary>
        /// Fields are not set in the constructor, so every flag reads as null until UnPack succeeds
        /// or a setter runs.
        /// </summary>
        private string _magstripe;
        private string _emvChip;
        private string _emvContactless;
        private string _cameraFront;
        private string _laserScanner;
        private string _cameraRear;
        private string _printer;
        private string _touchscreen;


        /// <summary>
        /// Class constructor.
        /// </summary>
        public HardwareConfigurationBitmap()
        {

        }

        /// <summary>
        /// Unpack the message.
        /// </summary>
        /// <param name="message">Message to be unpacked.</param>
        /// <returns>Succeed or not.</returns>
        internal bool UnPack(string message)
        {
            //Message length check.
            if (message.Length != 16)
            {
                // The length must be exactly 16 even though only the first 8 characters are read,
                // and the other 8 are ignored. On failure no field is touched, so earlier values
                // remain (or null on a new instance). A null message throws at the Length access
                // before this point.
                return false;
            }

            // Post-increment reads offsets 0 through 7, one character each. The order of these
            // eight lines is the wire order, so swapping two lines swaps the meaning of two flags.
            int nI = 0;
            // Each flag is kept as a one-character string. Its value is not checked against "0" or
            // "1".
            _magstripe = message.Substring(nI++, 1);
            _emvChip = message.Substring(nI++, 1);
            _emvContactless = message.Substring(nI++, 1);
            _cameraFront = message.Substring(nI++, 1);
            _laserScanner = message.Substring(nI++, 1);
            _cameraRear = message.Substring(nI++, 1);
            _printer = message.Substring(nI++, 1);
            _touchscreen = message.Substring(nI++, 1);

            // Always true once the length test passes, because the characters themselves are not
            // checked.
            return true;
        }

        
        /// <summary>
        /// Magstripe. "0" not supported. "1" supported.
        /// </summary>
        public string Magstripe
        {
            get
            {
                return _magstripe;
            }

            set
            {
                _magstripe = value;
            }
        }


        /// <summary>
        /// EMV chip. "0" not supported. "1" supported.
        /// </summary>
        public string EmvChip
        {
            get
            {
                return _emvChip;
            }

            set
            {
                _emvChip = value;
            }
        }


        /// <summary>
        /// EMV contactless. "0" not supported. "1" supported.
        /// </summary>
        public string EmvContactless
        {
            get
            {
                return _emvContactless;
            }

            set
            {
                _emvContactless = value;
            }
        }


        /// <summary>
        /// Camera front. "0" not supported. "1" supported.
        /// </summary>
        public string CameraFront
        {
            get
            {
                return _cameraFront;
            }

            set
            {
                _cameraFront = value;
            }
        }


        /// <summary>
        /// Laser scanner. "0" not supported. "1" supported.
        /// </summary>
        public string LaserScanner
        {
            get
            {
                return _laserScanner;
            }

            set
            {
                _laserScanner = value;
            }
        }


        /// <summary>
        /// Camera rear. "0" not supported. "1" supported.
        /// </summary>
        public string CameraRear
        {
            get
            {
                return _cameraRear;
            }

            set
            {
                _cameraRear = value;
            }
        }


        /// <summary>
        /// Printer. "0" not supported. "1" supported.
        /// </summary>
        public string Printer
        {
            get
            {
                return _printer;
            }

            set
            {
                _printer = value;
            }
        }


        /// <summary>
        /// Touchscreen. "0" not supported. "1" supported.
        /// </summary>
        public string Touchscreen
        {
            get
            {
                return _touchscreen;
            }

            set
            {
                _touchscreen = value;
            }
        }
        
    }


    /// <summary>
    /// Host credential request structure.
    /// This structure is used for some administrative messages. 
    /// </summary>
    [ComVisible(true)]
    [Guid("BA65B774-A541-46F1-84E3-6D05E74BFFE0")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class HostCredential
    {
        private string _mid;
        private string _serviceUser;
        private string _servicePassword;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public HostCredential()
        {
            // Empty defaults mean an unset credential contributes nothing between its separators.
            _mid = "";
            _serviceUser = "";
            _servicePassword = "";
        }

        /// <summary>
        /// Make host credential info.
        /// </summary>
        /// <returns>Host credential message.</returns>
        internal string MakeHostCredentialInfo()
        {
            // Fields are written in the fixed order MID, service user, service password, with a US
            // between each. The separators are added even for empty values, so each field keeps
            // its position until RemoveUslessSeparator runs. Example: Mid "123", ServiceUser "u",
            // ServicePassword "p" give "123<US>u<US>p".
            string str = "";

            str += _mid;
            str += (char)SEPERATOR.US;
            str += _serviceUser;
            str += (char)SEPERATOR.US;
            str += _servicePassword;

            //Remove useless SEPERATOR.
            string uselessSeperators = "";
            uselessSeperators += (char)SEPERATOR.US;
            str = Common.RemoveUslessSeparator(str, uselessSeperators);

            return str;
        }

        /// <summary>
        /// Merchant identification.
        /// </summary>
        public string Mid
        {
            get
            {
                return _mid;
            }

            set
            {
                _mid = value;
            }
        }


        /// <summary>
        /// Service user.
        /// </summary>
        public string ServiceUser
        {
            get
            {
                return _serviceUser;
            }

            set
            {
                _serviceUser = value;
            }
        }


        /// <summary>
        /// Service password.
        /// </summary>
        public string ServicePassword
        {
            get
            {
                return _servicePassword;
            }

            set
            {
                _servicePassword = value;
            }
        }
    }


    /// <summary>
    /// Host credential response structure.
    /// This structure is used for some administrative messages.
    /// </summary>
    [ComVisible(true)]
    [Guid("CD6E0B4D-AA48-45F9-BB9F-D7EA2BABB04B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class HostCredentialRsp
    {
        /// <summary>
        /// Null until UnPack runs or the setter is used.
        /// </summary>
        private string _hostTid;


        /// <summary>
        /// Class constructor.
        /// </summary>
        public HostCredentialRsp()
        {

        }


        /// <summary>
        /// Unpack host credential respons information.
        /// </summary>
        /// <param name="strHostCredentialRspInfo">Host credential response to be unpacked.</param>
        /// <returns>Succeed or not.</returns>
        internal bool UnPack(string strHostCredentialRspInfo)
        {
            // Only the first US-separated field is used, and anything after it is ignored. A null
            // input throws at Split before FillStringArray is reached.
            string[] ss = Common.FillStringArray(strHostCredentialRspInfo.Split(new char[] { (char)SEPERATOR.US }));

            _hostTid = ss[0];

            // Always reports success, because the host TID content is not checked.
            return true;
        }


        /// <summary>
        /// Host terminal identification.
        /// </summary>
        public string HostTid
        {
            get
            {
                return _hostTid;
            }

            set
            {
                _hostTid = value;
            }
        }
    }


    /// <summary>
    /// Host gateway information structure.
    /// This structure can be used for some transactions.
    /// </summary> 
    [ComVisible(true)]
    [Guid("7984B8CC-A7FF-472D-A510-9930294B50F5")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class HostGateway
    {
        private string _hRef;
        private string _gatewayId;
        private string _tokenRequestFlag;
        private string _token;
        private string _cardType;
        private string _passThruData;
        private string _returnReason;
        private string _stationId;
        private string _globalUid;
        private string _customizeData1;
        private string _customizeData2;
        private string _customizeData3;
        private string _ewicDiscountAmount;
        private string _tokenSerialNum;


        /// <summary>
        /// These are the category labels written into the FSA pass-through string. The spelling and
        /// case here, such as "CoPay" and "OverTheCounter", go out exactly as written.
        /// </summary>
        private readonly string _healthCare = "HealthCare";
        private readonly string _rx = "Rx";
        private readonly string _vision = "Vision";
        private readonly string _dental = "Dental";
        private readonly string _clinical = "Clinical";
        private readonly string _copay = "CoPay";
        private readonly string _transit = "Transit";
        private readonly string _overTheCounter = "OverTheCounter";


        /// <summary>
        /// Class constructor.
        /// All of the fields are initialized to the default value.
        /// </summary>
        public HostGateway()
        {
            // With every field empty, a fresh instance makes MakeHostGateway return "".
            _hRef = "";
            _gatewayId = "";
            _tokenRequestFlag = "";
            _token = "";
            _cardType = "";
            _passThruData = "";
            _returnReason = "";
            _stationId = "";
            _globalUid = "";
            _customizeData1 = "";
            _customizeData2 = "";
            _customizeData3 = "";
            _ewicDiscountAmount = "";
            _tokenSerialNum = "";
        }

        /// <summary>
        /// Make host gateway information.
        /// </summary> 
        /// <returns>Host gateway message.</returns>
        internal string MakeHostGateway()
        {
            // None of these fields are mandatory and some fields only applicable for certain transactions 
            // so there will be number of total permutations only the setting of their fields will determine the used fields.
            // As long as one field has value, the string will return with the other fields missing altogether
            // Always return an empty string if no value has been stored for any of the properties.

            string strHostRef = "";

            // Each field is emitted only when non-empty, as NAME=value followed by US, in this
            // fixed order. A property set to null is treated like one set to "". Fields are
            // identified by their tag, so a skipped field leaves no empty slot, unlike the
            // positional messages elsewhere in this file. Values must not contain US, since US
            // ends each field. Example: only HRef "A1" and Token "T9" set gives
            // "HREF=A1<US>TOKEN=T9".
            if (!string.IsNullOrEmpty(_hRef))
            {
                strHostRef += "HREF=";
                strHostRef += _hRef;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_gatewayId))
            {
                strHostRef += "GATEWAYID=";
                strHostRef += _gatewayId;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_tokenRequestFlag))
            {
                strHostRef += "TOKENREQUEST=";
                strHostRef += _tokenRequestFlag;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_token))
            {
                strHostRef += "TOKEN=";
                strHostRef += _token;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_cardType))
            {
                strHostRef += "CARDTYPE=";
                strHostRef += _cardType;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_passThruData))
            {
                // PassThruData usually holds the output of a SetPassThruData overload. That text,
                // with its commas and "|", is carried as one tagged value.
                strHostRef += "PASSTHRUDATA=";
                strHostRef += _passThruData;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_returnReason))
            {
                strHostRef += "RETURNREASON=";
                strHostRef += _returnReason;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_stationId))
            {
                // The tag is STATIONNO even though the property is StationId.
                strHostRef += "STATIONNO=";
                strHostRef += _stationId;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_globalUid))
            {
                strHostRef += "GLOBALUID=";
                strHostRef += _globalUid;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_customizeData1))
            {
                strHostRef += "CUSTOMIZEDATA1=";
                strHostRef += _customizeData1;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_customizeData2))
            {
                strHostRef += "CUSTOMIZEDATA2=";
                strHostRef += _customizeData2;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_customizeData3))
            {
                strHostRef += "CUSTOMIZEDATA3=";
                strHostRef += _customizeData3;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_ewicDiscountAmount))
            {
                strHostRef += "EWICDISCOUNTAMOUNT=";
                strHostRef += _ewicDiscountAmount;
                strHostRef += (char)SEPERATOR.US;
            }
            if (!string.IsNullOrEmpty(_tokenSerialNum))
            {
                // The tag spells out TOKENSERIALNUMBER, while the property is TokenSerialNum.
                strHostRef += "TOKENSERIALNUMBER=";
                strHostRef += _tokenSerialNum;
                strHostRef += (char)SEPERATOR.US;
            }

            // Every emitted field ends with exactly one US, so cutting one character drops only
            // the final separator. When nothing was emitted the string is empty, EndsWith is false
            // and "" is returned.
            if (strHostRef.EndsWith(((char)SEPERATOR.US).ToString()))
            {
                strHostRef = strHostRef.Substring(0, strHostRef.Length - 1);
            }
            return strHostRef;
        }
        
        /// <summary>
        /// Set PassThruData with FLEET.
        /// PassThruData should be used to indicate the type of data passed in within this parameter. 
        /// </summary> 
        /// <param name="fleetDataArray">FLEET information.</param>
        /// <returns>None.</returns>
        public void SetPassThruData(FleetData[] fleetDataArray)
        {
            // A null or empty array returns without touching PassThruData, so an earlier value
            // survives. Any other call overwrites it.
            if (fleetDataArray == null || fleetDataArray.Length == 0)
            {
                return;
            }

            // The result is "FLEET:" followed by one entry per non-null element, each as
            // ProductCode,ProductAmount,UnitPrice,Quantity,UnitOfMeasure, with entries joined by
            // "|". Example: ("01","10.00","2.50","4","G") and ("02","3.00","1.50","2","EA") give
            // "FLEET:01,10.00,2.50,4,G|02,3.00,1.50,2,EA".
            string fleetInfo = "FLEET:";
            for (int i = 0; i < fleetDataArray.Length; i++)
            {
                // Null entries are skipped rather than throwing.
                if (fleetDataArray[i] != null)
                {
                    if (i != 0)
                    {
                        fleetInfo += "|";
                    }
                    fleetInfo += fleetDataArray[i].ProductCode;
                    fleetInfo += ",";
                    fleetInfo += fleetDataArray[i].ProductAmount;
                    fleetInfo += ",";
                    fleetInfo += fleetDataArray[i].UnitPrice;
                    fleetInfo += ",";
                    fleetInfo += fleetDataArray[i].Quantity;
                    fleetInfo += ",";
                    fleetInfo += fleetDataArray[i].UnitOfMeasure;
                }
            }
            // Written through the property setter, replacing whatever PassThruData held. The
            // prefix names the kind of data, so FLEET, FSA and eWIC content can be told apart in
            // the one pass-through field.
            PassThruData = fleetInfo;
        }


        /// <summary>
        /// Set PassThruData with FSA.
        /// PassThruData should be used to indicate the type of data passed in within this parameter. 
        /// </summary> 
        /// <param name="fsaData">FSA information.</param>
        /// <returns>None.</returns>
        public void SetPassThruData(FsaData fsaData)
        {
            if (fsaData == null)
            {
                return;
            }

            // isFirst records whether any category has been written yet. This puts "|" only
            // between emitted categories, never straight after the "FSA:" prefix or at the end.
            bool isFirst = true;
            // Categories appear in this fixed order, and only when their amount is non-empty.
            // Example: RxAmount "5.00" and DentalAmount "12.00", others empty, give
            // "FSA:Rx,5.00|Dental,12.00".
            string fsaInfo = "FSA:";

            if (!string.IsNullOrEmpty(fsaData.HealthCareAmount))
            {
                fsaInfo += _healthCare;
                fsaInfo += ",";
                fsaInfo += fsaData.HealthCareAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.RxAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _rx;
                fsaInfo += ",";
                fsaInfo += fsaData.RxAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.VisionAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _vision;
                fsaInfo += ",";
                fsaInfo += fsaData.VisionAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.DentalAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _dental;
                fsaInfo += ",";
                fsaInfo += fsaData.DentalAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.ClinicalAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _clinical;
                fsaInfo += ",";
                fsaInfo += fsaData.ClinicalAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.CopayAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _copay;
                fsaInfo += ",";
                fsaInfo += fsaData.CopayAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.TransitAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _transit;
                fsaInfo += ",";
                fsaInfo += fsaData.TransitAmount;
                isFirst = false;
            }
            if (!string.IsNullOrEmpty(fsaData.OverTheCounterAmount))
            {
                if (!isFirst)
                {
                    fsaInfo += "|";
                }
                fsaInfo += _overTheCounter;
                fsaInfo += ",";
                fsaInfo += fsaData.OverTheCounterAmount;
                isFirst = false;
            }

            // Assigned even when no amount is set, in which case PassThruData becomes just "FSA:".
            PassThruData = fsaInfo;
        }


        /// <summary>
        /// Set PassThruData with EWIC.
        /// PassThruData should be used to indicate the type of data passed in within this parameter. 
        /// </summary> 
        /// <param name="ewicDataArray">EWIC information.</param>
        /// <returns>None.</returns>
        public void SetPassThruData(EwicData[] ewicDataArray)
        {
            // A null or empty array returns without touching PassThruData, so an earlier value
            // survives.
            if (ewicDataArray == null || ewicDataArray.Length == 0)
            {
                return;
            }

            // The prefix is spelled "eWIC:" in mixed case, unlike the other prefixes. Each entry
            // is UpcPluInd,UpcPluData,UpcPrice,UpcQty, with entries joined by "|". Example:
            // ("0","012345678905","3.99","2") gives "eWIC:0,012345678905,3.99,2".
            string ewicDataInfo = "eWIC:";
            for (int i = 0; i < ewicDataArray.Length; i++)
            {
                // Null entries are skipped rather than throwing.
                if (ewicDataArray[i] != null)
                {
                    if (i != 0)
                    {
                        ewicDataInfo += "|";
                    }
                    ewicDataInfo += ewicDataArray[i].UpcPluInd;
                    ewicDataInfo += ",";
                    ewicDataInfo += ewicDataArray[i].UpcPluData;
                    ewicDataInfo += ",";
                    ewicDataInfo += ewicDataArray[i].UpcPrice;
                    ewicDataInfo += ",";
                    ewicDataInfo += ewicDataArray[i].UpcQty;
                }
            }

            // Replaces any previous PassThruData value, including one set by the FLEET or FSA
            // overloads.
            PassThruData = ewicDataInfo;
        }


        /// <summary>
        /// An indirect reference to sales receipt of the transaction on the host.
        /// </summary>
        public string HRef
        {
            get
            {
                return _hRef;
            }

            set
            {
                _hRef = value;
            }
        }


        /// <summary>
        /// Gateway ID.
        /// </summary>
        public string GatewayId
        {
            get
            {
                return _gatewayId;
            }

            set
            {
                _gatewayId = value;
            }
        }


        /// <summary>
        /// Token request flag.
        /// </summary>
        public string TokenRequestFlag
        {
            get
            {
                return _tokenRequestFlag;
            }

            set
            {
                _tokenRequestFlag = value;
            }
        }


        /// <summary>
        /// Token.
        /// </summary>
        public string Token
        {
            get
            {
                return _token;
            }

            set
            {
                _token = value;
            }
        }


        /// <summary>
        /// Card type.
        /// </summary>
        public string CardType
        {
            get
            {
                return _cardType;
            }

            set
            {
                _cardType = value;
            }
        }


        /// <summary>
        /// Pass thru data.
        /// </summary>
        public string PassThruData
        {
            get
            {
                return _passThruData;
            }

            // Every SetPassThruData overload writes through this setter and replaces the previous
            // value.
            set
            {
                _passThruData = value;
            }
        }


        /// <summary>
        /// Return reason.
        /// </summary>
        public string ReturnReason
        {
            get
            {
                return _returnReason;
            }

            set
            {
                _returnReason = value;
            }
        }


        /// <summary>
        /// Station ID.
        /// </summary>
        public string StationId
        {
            get
            {
                return _stationId;
            }

            set
            {
                _stationId = value;
            }
        }


        /// <summary>
        /// Global UID.
        /// </summary>
        public string GlobalUid
        {
            get
            {
                return _globalUid;
            }

            set
            {
                _globalUid = value;
            }
        }


        /// <summary>
        /// Customized data 1.
        /// </summary>
        public string CustomizeData1
        {
            get
            {
                return _customizeData1;
            }

            set
            {
                _customizeData1 = value;
            }
        }


        /// <summary>
        /// Customized data 2.
        /// </summary>
        public string CustomizeData2
        {
            get
            {
                return _customizeData2;
            }

            set
            {
                _customizeData2 = value;
            }
        }


        /// <summary>
        /// Customized data 3.
        /// </summary>
        public string CustomizeData3
        {
            get
            {
                return _customizeData3;
            }

            set
            {
                _customizeData3 = value;
            }
        }


        /// <summary>
        /// EWIC discount amount.
        /// The amount which can apple to the EWIC product. 
        /// </summary>
        public string EwicDiscountAmount
        {
            get
            {
                return _ewicDiscountAmount;
            }

            set
            {
                _ewicDiscountAmount = value;
            }
        }


        /// <summary>
        /// Token serial number.
        /// Used for transaction which PAN is encrypted.
        /// </summary>
        public string TokenSerialNum
        {
            get
            {
                return _tokenSerialNum;
            }

            set
            {
                _tokenSerialNum = value;
            }
        }
    }


    /// <summary>
    /// Host mesage structure.
    /// </summary> 
    [ComVisible(true)]
    [Guid("2EDC4C06-E905-4D57-ACA3-E8D28D3E2EAE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class HostRsp
    {
        /// <summary>
        /// All fields stay null until UnPack runs or a setter is used.
        /// </summary>
        private string _hostResponseCode;
        private string _hostResponseMessage;
        private string _authCode;
        private string _hostRefNum;
        private string _traceNumber;
        private string _batchNumber;
        private string _transactionIdentifier;
        private string _gatewayTransactionID;
        private string _hostDetailedMessage;
        private string _transactionIntegrityClass;
        private string _retrievalRefNum;
        private string _issuerResponseCode;
        private string _paymentAccountRefId;


        /// <summary>
        /// Class constructor.
        /// </summary> 
        public HostRsp()
        {

        }

        /// <summary>
        /// Unpack host response information.
        /// </summary> 
        /// <param name="strHostInfo">Host response information to be unpacked.</param>
        /// <returns>Succeed or not.</returns>
        internal bool UnPack(string strHostInfo)
        {
            // Fields are positional, from index 0 (response code) to index 12 (payment account
            // reference ID). Reading up to ss[12] needs FillStringArray to return at least 13
            // entries. Reordering these assignments changes which host value lands in which
            // property.
            string[] ss = Common.FillStringArray(strHostInfo.Split(new char[] { (char)SEPERATOR.US }));

            _hostResponseCode = ss[0];
            _hostResponseMessage = ss[1];
            _authCode = ss[2];
            _hostRefNum = ss[3];
            _traceNumber = ss[4];
            _batchNumber = ss[5];
            _transactionIdentifier = ss[6];
            _gatewayTransactionID = ss[7];
            _hostDetailedMessage = ss[8];
            _transactionIntegrityClass = ss[9];
            _retrievalRefNum = ss[10];
            _issuerResponseCode = ss[11];
            _paymentAccountRefId = ss[12];

            // Always true, because no field content is checked.
            return true;
        }


        /// <summary>
        /// Host response code.
        /// </summary>
        public string HostResponseCode
        {
            get
            {
                return _hostResponseCode;
            }

            set
            {
                _hostResponseCode = value;
            }
        }


        /// <summary>
        /// Host response message.
        /// </summary>
        public string HostResponseMessage
        {
            get
            {
                return _hostResponseMessage;
            }

            set
            {
                _hostResponseMessage = value;
            }
        }


        /// <summary>
        /// Authorization code.
        /// C store and retrieve ID in EBT/FSA messages.
        /// </summary>
        public string AuthCode
        {
            get
            {
                return _authCode;
            }

            set
            {
                _authCode = value;
            }
        }


        /// <summary>
        /// Host reference number.
        /// </summary>
        public string HostRefNum
        {
            get
            {
                return _hostRefNum;
            }

            set
            {
                _hostRefNum = value;
            }
        }


        /// <summary>
        /// Trace number.
        /// </summary>
        public string TraceNumber
        {
            get
            {
                return _traceNumber;
            }

            set
            {
                _traceNumber = value;
            }
        }


        /// <summary>
        /// Batch number.
        /// </summary>
        public string BatchNumber
        {
            get
            {
                return _batchNumber;
            }

            set
            {
                _batchNumber = value;
            }
        }


        /// <summary>
        /// Transaction identifier.
        /// The field supports Visa and MasterCard and is  used for linking an Authorization message with a Capture.
        /// This code must correspond with the code which was provided in the Authorization reply. 
        /// </summary>
        public string TransactionIdentifier
        {
            get
            {
                return _transactionIdentifier;
            }

            set
            {
                _transactionIdentifier = value;
            }
        }


        /// <summary>
        /// Gateway transaction ID.
        /// Unique transaction ID generated by the gateway. 
        /// </summary>
        public string GatewayTransactionID
        {
            get
            {
                return _gatewayTransactionID;
            }

            set
            {
                _gatewayTransactionID = value;
            }
        }

        /// <summary>
        /// Host detailed message.
        /// Contains more descriptive text related to transaction response. 
        /// </summary>
        public string HostDetailedMessage
        {
            get
            {
                return _hostDetailedMessage;
            }

            set
            {
                _hostDetailedMessage = value;
            }
        }

        /// <summary>
        /// Transaction integrity class.
        /// Contains transaction information at AVS, CVV2, CVC2 levels. 
        /// </summary>
        public string TransactionIntegrityClass
        {
            get
            {
                return _transactionIntegrityClass;
            }

            set
            {
                _transactionIntegrityClass = value;
            }
        }

        /// <summary>
        /// Retrieval reference number.
        /// </summary>
        public string RetrievalRefNum
        {
            get
            {
                return _retrievalRefNum;
            }

            set
            {
                _retrievalRefNum = value;
            }
        }

        /// <summary>
        /// Issuer response code.
        /// Present for approved Visa debit transactions. 
        /// </summary>
        public string IssuerResponseCode
        {
            get
            {
                return _issuerResponseCode;
            }

            set
            {
                _issuerResponseCode = value;
            }
        }

        /// <summary>
        /// Payment account reference ID.
        /// Stores the VISA payment account reference identifier issued for the given account number. 
        /// </summary>
        public string PaymentAccountRefId
        {
            get
            {
                return _paymentAccountRefId;
            }

            set
            {
                _paymentAccountRefId = value;
            }
        }
    }


    /// <summary>
    /// Item detail structure.
    /// This structure is array for 'itemDetails' parameter of 'SaleRequest'.
    /// </summary>
    [ComVisible(true)]
    [Guid("A1E4E528-D281-483D-B543-5413E6B1BB63")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ItemDetail
    {
        private string _productName;
        private string _pluCode;
        private string _price;
        private string _unit;
        private string _unitPrice;
        private string _tax;
        private string _quantity;
        private string _productImageName;
        private string _productImageDescription;


        /// <summary>
        /// Class constructor.
        /// All of the fields are initialized to the default value.
        /// </summary>
        public ItemDetail()
        {
            // Empty defaults let an unset field leave an empty slot between the commas.
            _productName = "";
            _pluCode = "";
            _price = "";
            _unit = "";
            _unitPrice = "";
            _tax = "";
            _quantity = "";
            _productImageName = "";
            _productImageDescription = "";
        }

        /// <summary>
        /// Pack the message.
        /// </summary>
        /// <returns>Packed message.</returns>
        public string Pack()
        {
            // The nine fields are joined with commas in this fixed order before the separator
            // pass. A comma inside a value would read as a field boundary, so values must not
            // contain commas. Example: ProductName "Tea", PluCode "100", Price "2.00" and the rest
            // empty give "Tea,100,2.00,,,,,," before RemoveUslessSeparator.
            return Common.RemoveUslessSeparator(
                _productName + ","
                + _pluCode + ","
                + _price + ","
                + _unit + ","
                + _unitPrice + ","
                + _tax + ","
                + _quantity + ","
                + _productImageName + ","
                + _productImageDescription
                , ",");
        }

        /// <summary>
        /// Product name.
        /// </summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }

            set
            {
                _productName = value;
            }
        }


        /// <summary>
        /// PLU code.
        /// </summary>
        public string PluCode
        {
            get
            {
                return _pluCode;
            }

            set
            {
                _pluCode = value;
            }
        }


        /// <summary>
        /// Price.
        /// </summary>
        public string Price
        {
            get
            {
                return _price;
            }

            set
            {
                _price = value;
            }
        }


        /// <summary>
        /// Unit.
        /// </summary>
        public string Unit
        {
            get
            {
                return _unit;
            }

            set
            {
                _unit = value;
            }
        }


        /// <summary>
        /// Unit price.
        /// </summary>
        public string UnitPrice
        {
            get
            {
                return _unitPrice;
            }

            set
            {
                _unitPrice = value;
            }
        }


        /// <summary>
        /// Tax.
        /// </summary>
        public string Tax
        {
            get
            {
                return _tax;
            }

            set
            {
                _tax = value;
            }
        }


        /// <summary>
        /// Quantity.
        /// </summary>
        public string Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                _quantity = value;
            }
        }

        
        /// <summary>
        /// Product image name.
        /// </summary>
        public string ProductImageName
        {
            get
            {
                return _productImageName;
            }

            set
            {
                _productImageName = value;
            }
        }


        /// <summary>
        /// Product image description.
        /// </summary>
        public string ProductImageDescription
        {
            get
            {
                return _productImageDescription;
            }

            set
            {
                _productImageDescription = value;
            }
        }
        
    }

    /// <summary>
    /// Line Item Detail structure.
    /// </summary>
    [ComVisible(true)]
    [Guid("1D29209A-E6A8-4C62-8D4C-143311C698AC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class LineItemDetail
    {
        private string _itemSequenceNumber;
        private string _productCode;
        private string _itemCommodityCode;
        private string _itemDescription;
        private string _itemQuantity;
        private string _itemMeasurementUnit;
        private string _itemUnitPrice;
        private string _itemDiscountAmount;
        private string _itemDiscountRate;
        /// <summary>
        /// Null by default, meaning no tax details are sent.
        /// </summary>
        private TaxDetail[] _taxDetails;
        private string _lineItemTotal;


        /// <summary>
        /// Class constructor.
        /// All of the fields are initialized to the default value.
        /// </summary>
        public LineItemDetail()
        {
            // Empty defaults let an unset field leave an empty slot between the RS separators.
            _itemSequenceNumber = "";
            _productCode = "";
            _itemCommodityCode = "";
            _itemDescription = "";
            _itemQuantity = "";
            _itemMeasurementUnit = "";
            _itemUnitPrice = "";
            _itemDiscountAmount = "";
            _itemDiscountRate = "";
            _taxDetails = null;
            _lineItemTotal = "";
        }

        /// <summary>
        /// Make line item detail information.
        /// </summary>
        /// <returns>Line item detail message.</returns>
        internal string MakeLineItemDetailInfo()
        {
            // Eleven RS-separated fields in a fixed order, with tax details in the tenth slot as
            // one nested string. Separators are appended even around empty values, so each field
            // keeps its position before RemoveUslessSeparator runs.
            string str = "";

            str += ItemSequenceNumber;
            str += (char)SEPERATOR.RS;
            str += ProductCode;
            str += (char)SEPERATOR.RS;
            str += ItemCommodityCode;
            str += (char)SEPERATOR.RS;
            str += ItemDescription;
            str += (char)SEPERATOR.RS;
            str += ItemQuantity;
            str += (char)SEPERATOR.RS;
            str += ItemMeasurementUnit;
            str += (char)SEPERATOR.RS;
            str += ItemUnitPrice;
            str += (char)SEPERATOR.RS;
            str += ItemDiscountAmount;
            str += (char)SEPERATOR.RS;
            str += ItemDiscountRate;
            str += (char)SEPERATOR.RS;
            // Tax details nest inside a single RS field, so their text must not contain RS.
            str += MakeTaxDetailInfo();
            str += (char)SEPERATOR.RS;
            str += LineItemTotal;

            //Remove useless SEPERATOR.
            string uselessSeperators = "";
            uselessSeperators += (char)SEPERATOR.RS;
            str = Common.RemoveUslessSeparator(str, uselessSeperators);

            // GS is appended after RemoveUslessSeparator, so the RS separator pass never sees it.
            // Every line item ends with GS, which lets callers concatenate items into one list.
            str += (char)SEPERATOR.GS;

            return str;
        }

        /// <summary>
        /// Make tax detail information.
        /// </summary>
        /// <returns>Tax detail message.</returns>
        internal string MakeTaxDetailInfo()
        {
            string str = "";

            // A null or empty array yields "", which leaves the tenth RS slot empty.
            if (TaxDetails == null || TaxDetails.Length == 0)
            {
                return str;
            }

            for (int i = 0; i < TaxDetails.Length; i++)
            {
                // Null entries are skipped rather than throwing.
                if (TaxDetails[i] == null)
                {
                    continue;
                }

                // No separator is inserted between entries here. The "|" pass below runs on the
                // already joined text of all non-null entries.
                str += TaxDetails[i].MakeTaxDetailInfo();
            }


            //Remove useless SEPERATOR.
            string uselessSeperators = "";
            uselessSeperators += "|";
            str = Common.RemoveUslessSeparator(str, uselessSeperators);

            return str;
        }


        /// <summary>
        /// Item sequence number. 
        /// Sequence number of current item. 
        /// </summary>
        public string ItemSequenceNumber
        {
            get
            {
                return _itemSequenceNumber;
            }

            set
            {
                _itemSequenceNumber = value;
            }
        }


        /// <summary>
        /// Product code.
        /// </summary>
        public string ProductCode
        {
            get
            {
                return _productCode;
            }

            set
            {
                _productCode = value;
            }
        }


        /// <summary>
        /// Item commodity code. 
        /// </summary>
        public string ItemCommodityCode
        {
            get
            {
                return _itemCommodityCode;
            }

            set
            {
                _itemCommodityCode = value;
            }
        }


        /// <summary>
        /// Item description. 
        /// </summary>
        public string ItemDescription
        {
            get
            {
                return _itemDescription;
            }

            set
            {
                _itemDescription = value;
            }
        }


        /// <summary>
        /// Item quantity. 
        /// </summary>
        public string ItemQuantity
        {
            get
            {
                return _itemQuantity;
            }

            set
            {
                _itemQuantity = value;
            }
        }


        /// <summary>
        /// Item measurement unit. 
        /// </summary>
        public string ItemMeasurementUnit
        {
            get
            {
                return _itemMeasurementUnit;
            }

            set
            {
                _itemMeasurementUnit = value;
            }
        }


        /// <summary>
        /// Item unit price.
        /// </summary>
        public string ItemUnitPrice
        {
            get
            {
                return _itemUnitPrice;
            }

            set
            {
                _itemUnitPrice = value;
            }
        }

        /// <summary>
        /// Item discount amount. 
        /// </summary>
        public string ItemDiscountAmount
        {
            get
            {
                return _itemDiscountAmount;
            }

            set
            {
                _itemDiscountAmount = value;
            }
        }


        /// <summary>
        /// Item discount rate. 
        /// </summary>
        public string ItemDiscountRate
        {
            get
            {
                return _itemDiscountRate;
            }

            set
            {
                _itemDiscountRate = value;
            }
        }


        /// <summary>
        /// Tax detail. 
        /// </summary>
        public TaxDetail[] TaxDetails
        {
            get
            {
                return _taxDetails;
            }

            set
            {
                _taxDetails = value;
            }
        }

        /// <summary>
        /// Line item total. 
        /// </summary>
        public string LineItemTotal
        {
            get
            {
                return _lineItemTotal;
            }

            set
            {
                _lineItemTotal = value;
            }
        }
    }


    /// <summary>
    /// LodgingItem structure.
    /// </summary>
    [ComVisible(true)]
    [Guid("FBAECAF1-0284-4C91-A1C5-6D92B3FCA4E1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class LodgingItem
    {
        private string _itemType;
        private string _itemAmount;
        private string _itemCode;


        /// <summary>
        /// Class constructor.
        /// </summary>
        public LodgingItem()
        {

        }


        /// <summary>
        /// Make lodging item.
        /// </summary>
        /// <returns>Lodging item message.</returns>
        internal string MakeLodgingItem()
        {
            // Type, amount and code are joined by commas in this order. The fields are not set in
            // the constructor, and a null field adds "" to the string. Example: ItemType "1",
            // ItemAmount "25.00", ItemCode "X9" give "1,25.00,X9".
            string str = "";

            str += ItemType;
            str += ",";
            str += ItemAmount;
            str += ",";
            str += ItemCode;

            //Remove useless SEPERATOR.
            str = Common.RemoveUslessSeparator(str, ",");

            return str;
        }


        /// <summary>
        /// Item Type. eTicket by Travel Request
        /// </summary>
        public string ItemType
        {
            get
            {
                return _itemType;
            }

            set
            {
                _itemType = value;
            }
        }


        /// <summary>
        /// ItemAmount. Total amount of items.
        /// </summary>
        public string ItemAmount
        {
            get
            {
                return _itemAmount;
            }

            set
            {
                _itemAmount = value;
            }
        }


        /// <summary>
        /// ItemCode. Product or Service Exchange Code (PLU or SKU).
        /// </summary>
        public string ItemCode
        {
            get
            {
                return _itemCode;
            }

            set
            {
                _itemCode = value;
            }
        }
    }

    /// <summary>
    /// Lodging structure.
    /// </summary>
    [ComVisible(true)]
    [Guid("E5AAD34E-C0D9-433F-A4D5-A624DB83A74D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Lodging
    {
        /// <summary>
        /// There is no explicit constructor, so all fields start null. C# concatenation turns a
        /// null string into "", and null arrays are handled by MakeRoomRates and MakeLodgingItems,
        /// so an unset field gives an empty slot.
        /// </summary>
        private string _roomNumber;
        private string _folioNumber;
        private RoomRate[] _roomRates;
        private string _chargeType;
        private string _noShowFlag;
        private string _checkInDate;
        private string _checkOutDate;
        private string _specialProgramCode;
        private string _departureAdjustedAmount;
        private LodgingItem[] _lodgingItems;

        /// <summary>
        /// Make lodging information.
        /// </summary>
        /// <returns>Lodging message.</returns>
        internal string MakeLodgingInfo()
        {

            // Ten US-separated fields in a fixed order. Room rates and lodging items each fill one
            // field with a "|" list, so their text must not contain US. Separators are appended
            // even around empty values, so positions hold until RemoveUslessSeparator runs.
            string str = "";

            str += RoomNumber;
            str += (char)SEPERATOR.US;
            str += FolioNumber;
            str += (char)SEPERATOR.US;
            str += MakeRoomRates(RoomRates);
            str += (char)SEPERATOR.US;
            str += ChargeType;
            str += (char)SEPERATOR.US;
            str += NoShowFlag;
            str += (char)SEPERATOR.US;
            str += CheckInDate;
            str += (char)SEPERATOR.US;
            str += CheckOutDate;
            str += (char)SEPERATOR.US;
            str += SpecialProgramCode;
            str += (char)SEPERATOR.US;
            str += DepartureAdjustedAmount;
            str += (char)SEPERATOR.US;
            str += MakeLodgingItems(LodgingItems);

            //Remove useless SEPERATOR.
            string uselessSeperators = "";
            uselessSeperators += (char)SEPERATOR.US;
            str = Common.RemoveUslessSeparator(str, uselessSeperators);

            return str;
        }

        /// <summary>
        /// Make room rates.
        /// </summary>
        /// <param name="roomRates">A structure providing the room dates information.</param>
        /// <returns>Packed room rates information.</returns>
        private string MakeRoomRates(RoomRate[] roomRates)
        {
            // A null or empty array yields an empty field in the lodging message.
            if (roomRates == null || roomRates.Length == 0)
            {
                return "";
            }

            string str = "";

            for (int i = 0; i < roomRates.Length; i++)
            {
                // "|" goes before every entry except the first, so n rates get n-1 separators.
                // Example: three rates give "r1|r2|r3".
                if (i != 0)
                {
                    str += "|";
                }

                // Entries must be non-null. Unlike the tax detail loop there is no skip, so a null
                // element throws NullReferenceException.
                str += roomRates[i].MakeRoomRate();
            }

            return str;
        }


        /// <summary>
        /// Make lodging items.
        /// </summary>
        /// <param name="lodgingItems">A structure providing the lodging items information.</param>
        /// <returns>Packed lodging items information.</returns>
        private string MakeLodgingItems(LodgingItem[] lodgingItems)
        {
            // A null or empty array yields an empty last field in the lodging message.
            if (lodgingItems == null || lodgingItems.Length == 0)
            {
                return "";
            }

            string str = "";

            for (int i = 0; i < lodgingItems.Length; i++)
            {
                // "|" goes before every entry except the first. Example: two items give "a|b".
                if (i != 0)
                {
                    str += "|";
                }

                // Entries must be non-null, because a null element throws NullReferenceException.
                // Each item's own commas stay inside its "|"-separated entry.
                str += lodgingItems[i].MakeLodgingItem();
            }

            return str;
        }


        /// <summary>
        /// Room Number.
        /// </summary>
        public string RoomNumber
        {
            get
            {
                return _roomNumber;
            }

            set
            {
                _roomNumber = value;
            }
        }


        /// <summary>
        /// Folio number.
        /// </summary>
        public string FolioNumber
        {
            get
            {
                return _folioNumber;
            }

            set
            {
                _folioNumber = value;
            }
        }


        /// <summary>
        /// Room Rates.
        /// </summary>
        public RoomRate[] RoomRates
        {
            get
            {
                return _roomRates;
            }

            set
            {
                _roomRates = value;
            }
        }


        /// <summary>
        /// Charge type.
        /// 0="Room Posting".
        /// 1="Deposit Access".
        /// 2="Direct Bill". 
        /// </summary>
        public string ChargeType
        {
            get
            {
                return _chargeType;
            }

            // The charge type code is not checked against the listed values and is sent as given.
            set
            {
                _chargeType = value;
            }
        }


        /// <summary>
        /// No show flag.
        /// "Y"= Guest didn't show.
        /// "N"=Also optional
        /// </summary>
        public string NoShowFlag
        {
            get
            {
                return _noShowFlag;
            }

            set
            {
                _noShowFlag = value;
            }
        }


        /// <summary>
        /// Check in date.
        /// Format: YYYYMMDD
        /// </summary>
        public string CheckInDate
        {
            get
            {
                return _checkInDate;
            }

            // The YYYYMMDD format is not checked, so the value goes into the message as given.
            set
            {
                _checkInDate = value;
            }
        }


        /// <summary>
        /// Check out date.
        /// "YYYYMMDD"
        /// </summary>
        public string CheckOutDate
        {
            get
            {
                return _checkOutDate;
            }

            set
            {
                _checkOutDate = value;
            }
        }


        /// <summary>
        /// Special program code.
        /// 0="Not applicable or unspecified"
        /// 1="Reservation Service No Show"
        /// 2="Advanced deposit"
        /// 3="Lodging - Direct bill guest is not held liable for balance of account at time of checkout."
        /// </summary>
        public string SpecialProgramCode
        {
            get
            {
                return _specialProgramCode;
            }

            set
            {
                _specialProgramCode = value;
            }
        }


        /// <summary>
        /// Departure adjusted amount.
        /// </summary>
        public string DepartureAdjustedAmount
        {
            get
            {
                return _departureAdjustedAmount;
            }

            set
            {
                _departureAdjustedAmount = value;
            }
        }


        /// <summary>
        /// Lodging items.
        /// </summary>
        public LodgingItem[] LodgingItems
        {
            get
            {
                return _lodgingItems;
            }

            set
            {
                _lodgingItems = value;
            }
        }
    }

    /// <summary>
    /// Moto E-commerce request structure.
    /// </summary>
    [ComVisible(true)]
    [Guid("911067B4-BF35-4EB7-8121-E3C7234CE593")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MotoECommerceReq
    {
        private string _mode;
        private string _transactionType;
        private string _secureType;
        private string _orderNumber;
        private string _installments;
        private string _currentInstallment;


        /// <summary>
        /// Class constructor.
        /// </summary>
        public MotoECommerceReq()
        {
            // Empty defaults let an unset field leave an empty slot between separators.
            _mode = "";
            _transactionType = "";
            _secureType = "";
            _orderNumber = "";
            _installments = "";
            _currentInstallment = "";
        }


        /// <summary>
        /// Make MOTOECOMMERCE request information.
        /// </summary>
        /// <returns>MOTO E-commerce message.</returns>
        internal string MakeMotoECommerceRequestInfo()
        {
            // Six US-separated fields in a fixed order, the same order in which
            // MotoECommerceRsp.UnPack reads its six positions. Separators are added even after
            // empty values, so positions hold until RemoveUslessSeparator runs.
            string strMotoECommerceInfo = "";

            strMotoECommerceInfo += Mode;
            strMotoECommerceInfo += (char)SEPERATOR.US;

            strMotoECommerceInfo += TransactionType;
            strMotoECommerceInfo += (char)SEPERATOR.US;

            strMotoECommerceInfo += SecureType;
            strMotoECommerceInfo += (char)SEPERATOR.US;

            strMotoECommerceInfo += OrderNumber;
            strMotoECommerceInfo += (char)SEPERATOR.US;

            strMotoECommerceInfo += Installments;
            strMotoECommerceInfo += (char)SEPERATOR.US;

            strMotoECommerceInfo += CurrentInstallment;

            //Remove useless SEPERATOR.
            string uselessSeperators = "";
            uselessSeperators += (char)SEPERATOR.US;
            strMotoECommerceInfo = Common.RemoveUslessSeparator(strMotoECommerceInfo, uselessSeperators);

            return strMotoECommerceInfo;
        }

        /// <summary>
        /// Mode.
        /// </summary>
        public string Mode
        {
            get
            {
                return _mode;
            }

            set
            {
                _mode = value;
            }
        }


        /// <summary>
        /// Transaction type.
        /// </summary>
        public string TransactionType
        {
            get
            {
                return _transactionType;
            }

            set
            {
                _transactionType = value;
            }
        }


        /// <summary>
        /// Secure type.
        /// </summary>
        public string SecureType
        {
            get
            {
                return _secureType;
            }

            set
            {
                _secureType = value;
            }
        }


        /// <summary>
        /// Order number.
        /// </summary>
        public string OrderNumber
        {
            get
            {
                return _orderNumber;
            }

            set
            {
                _orderNumber = value;
            }
        }


        /// <summary>
        /// Installments.
        /// </summary>
        public string Installments
        {
            get
            {
                return _installments;
            }

            set
            {
                _installments = value;
            }
        }


        /// <summary>
        /// Current installment.
        /// </summary>
        public string CurrentInstallment
        {
            get
            {
                return _currentInstallment;
            }

            set
            {
                _currentInstallment = value;
            }
        }
    }


    /// <summary>
    /// Moto E-commerce response structure.
    /// </summary>
    [ComVisible(true)]
    [Guid("0575992B-CCD5-41B5-B490-B487688578C8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MotoECommerceRsp
    {
        /// <summary>
        /// All fields stay null until UnPack runs or a setter is used.
        /// </summary>
        private string _mode;
        private string _transactionType;
        private string _secureType;
        private string _orderNumber;
        private string _installments;
        private string _currentInstallment;
        

        /// <summary>
        /// Class constructor.
        /// </summary>
        public MotoECommerceRsp()
        {
            
        }


        /// <summary>
        /// Unpack MOTOECOMMERCE response information.
        /// </summary>
        /// <returns>Succeed or not.</returns>
        internal bool UnPack(string strMotoECommerceInfo)
        {
            // Fields are positional, and reading up to ss[5] needs FillStringArray to return at
            // least 6 entries. A null input throws at Split.
            string[] ss = Common.FillStringArray(strMotoECommerceInfo.Split(new char[] { (char)SEPERATOR.US }));

            _mode = ss[0];
            _transactionType = ss[1];
            _secureType = ss[2];
            _orderNumber = ss[3];
            _installments = ss[4];
            _currentInstallment = ss[5];

            // Always true, because no field content is checked.
            return true;
        }


        /// <summary>
        /// Mode.
        /// </summary>
        public string Mode
        {
            get
            {
                return _mode;
            }

            set
            {
                _mode = value;
            }
        }


        /// <summary>
        /// Transaction type.
        /// </summary>
        public string TransactionType
        {
            get
            {
                return _transactionType;
            }

            set
            {
                _transactionType = value;
            }
        }


        /// <summary>
        /// Secure type.
        /// </summary>
        public string SecureType
        {
            get
            {
                return _secureType;
            }

            set
            {
                _secureType = value;
            }
        }


        /// <summary>
        /// Order number.
        /// </summary>
        public string OrderNumber
        {
            get
            {
                return _orderNumber;
            }

            set
            {
                _orderNumber = value;
            }
        }


        /// <summary>
        /// Installments.
        /// </summary>
        public string Installments
        {
            get
            {
                return _installments;
            }

            set
            {
                _installments = value;
            }
        }


        /// <summary>
        /// Current installment.
        /// </summary>
        public string CurrentInstallment
        {
            get
            {
                return _currentInstallment;
            }

            set
            {
                _currentInstallment = value;
            }
        }
    }

    /// <summary>
    /// Multi merchant structure.
    /// </summary>
    [ComVisible(true)]
    [Guid("8C2F1C37-51F6-49DD-8EA7-151443BD4821")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MultiMerchant
    {
        /// <summary>
        /// Null by default, so an unset id or name is skipped rather than sent empty.
        /// </summary>
        private string _id;
        private string _name;


        /// <summary>
        /// Class constructor.
        /// </summary>
        public MultiMerchant()
        {
            
        }


        /// <summary>
        /// Make multi merchant information.
        /// </summary>
        /// <returns>Multi merchant message.</returns>
        internal string MakeMultiMerchant()
        {
            // Tagged like HostGateway, so MM_ID= and MM_NAME= appear only when non-empty, with the
            // ID first. Example: Id "7" and Name "Main" give "MM_ID=7<US>MM_NAME=Main". With only
            // Name set the result is "MM_NAME=Main".
            string str = "";

            // The test reads the field while the append reads the property. Both see the same
            // value, since the property returns the field unchanged.
            if (!string.IsNullOrEmpty(_id))
            {
                str += "MM_ID=";
                str += Id;
                str += (char)SEPERATOR.US;
            }

            if (!string.IsNullOrEmpty(_name))
            {
                str += "MM_NAME=";
                str += Name;
                str += (char)SEPERATOR.US;
            }

            // Drops the single trailing US. With nothing set, str is "" and is returned as is.
            if (str.EndsWith(((char)SEPERATOR.US).ToString()))
            {
                str = str.Substring(0, str.Length - 1);
            }

            return str;
        }


        /// <summary>
        /// Multi merchant id.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }


        /// <summary>
        /// Multi merchant name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
    }
}
