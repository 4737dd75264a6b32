/*
 * Parses a detail report reply from the terminal into typed fields. UnPack decodes the bytes as
 * ISO-8859-1, trims the framing characters, splits the rest on Asc.Fs and reads each field by a
 * fixed index. Scalar codes are stored as strings, grouped sections go to sub-objects that parse
 * themselves, and the additional-info field goes through AdditionalInfoRspSplit, whose parts are
 * copied out. Property values reflect a reply only after UnPack has returned true.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Report
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("63383BDF-FCAC-4EAB-866F-9C245FDFD6DE")]
    public class LocalDetailReportRsp:Response
    {

        private string _totalRecord;
        private string _recordNumber;
        private HostRsp _hostInformation;
        private string _edcType;
        private string _transactionType;
        private string _originalTransactionType;
        private AmountRsp _amountInformation;
        private AccountRsp _accountInformation;
        private TraceRsp _traceInformation;
        private CashierRsp _cashierInformation;
        private CommercialRsp _commercialInformation;
        private CheckRsp _checkInformation;
        
        private Restaurant _restaurant;
        private ReportTransInfo _reportTransInfo;
        private CardInfo _cardInfo;
        private MultiMerchant _multiMerchant;
        private ReportEmvTag _reportEmvTag;
        private FleetCard _fleetCard;
        private TorRsp _torInformation;
        /// <summary>
        /// Only the sections that UnPack fills in place are created here. Restaurant,
        /// ReportTransInfo, CardInfo, MultiMerchant, ReportEmvTag and FleetCard stay null until
        /// UnPack copies them from AdditionalInfoRspSplit. If a caller sets one of the created
        /// objects to null through its setter, the matching UnPack call throws.
        /// </summary>
        public LocalDetailReportRsp()
        {
            _hostInformation = new HostRsp();
            _amountInformation = new AmountRsp();
            _accountInformation = new AccountRsp();
            _traceInformation = new TraceRsp();
            _cashierInformation = new CashierRsp();
            _commercialInformation = new CommercialRsp();
            _checkInformation = new CheckRsp();
            _torInformation = new TorRsp();
        }

        /// <summary>
        /// Returns false without touching any field when the decoded text is shorter than 5
        /// characters; otherwise it assigns every field and returns true.
        /// </summary>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one character, so the character offsets below
            // equal byte offsets in the buffer.
            var response = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            if (response.Length < 5) return  false;


            // Drops the first three and the last two characters. Example: a 100-character reply
            // keeps characters 3 through 97 through Substring(3, 95). A 5-character reply leaves
            // an empty string, which splits into one empty element.
            response = response.Substring(3, response.Length- (3 + 2));
            // Indexes 0 and 1 are not read. The highest index read is 17, so the array from
            // Common.FillStringArray needs at least 18 entries, or the reads below throw
            // IndexOutOfRangeException.
            var values = Common.FillStringArray(response.Split((char)Asc.Fs));

            _responseCode = values[2];
            _responseMessage = values[3];
            _totalRecord = values[4];
            _recordNumber = values[5];
            _hostInformation.UnPack(values[6]);
            _edcType = values[7];
            _transactionType = values[8];
            _originalTransactionType = values[9];
            _amountInformation.UnPack(values[10]);
            _accountInformation.UnPack(values[11]);
            _traceInformation.UnPack(values[12]);
            _cashierInformation.UnPack(values[13]);
            _commercialInformation.UnPack(values[14]);
            _checkInformation.UnPack(values[15]);
            // A new splitter is made on each call, so the six additional-info properties are
            // replaced as a whole each time and not merged with earlier values.
            var additionalSplit = new AdditionalInfoRspSplit();
            additionalSplit.Unpack(values[16]);
            _restaurant = additionalSplit.Restaurant;
            _reportTransInfo = additionalSplit.ReportTransInfo;
            _cardInfo = additionalSplit.CardInfo;
            _multiMerchant = additionalSplit.MultiMerchant;
            _reportEmvTag = additionalSplit.ReportEmvTag;
            _fleetCard = additionalSplit.FleetCard;
            // The last field is parsed into the TorRsp created in the constructor.
            _torInformation.UnPack(values[17]);
            return true;
        }

        /// <summary>
        /// Always returns false; this class does not parse JSON.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer) {return false;}

        #region Getter/Setter

        public string TotalRecord
        {
            get { return _totalRecord; }
            set { _totalRecord = value; }
        }

        public string RecordNumber
        {
            get { return _recordNumber; }
            set { _recordNumber = value; }
        }

        public HostRsp HostInformation
        {
            get { return _hostInformation; }
            set { _hostInformation = value; }
        }

        /// <summary>
        /// The stored string is the raw code from the reply and is converted on each get; setting
        /// the property replaces it with the converted code.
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

        /// <summary>
        /// Uses the same TransType conversion as TransactionType, applied to the separate field
        /// read from index 9.
        /// </summary>
        public TransType OriginalTransactionType
        {
            get
            {
                return Common.ParseStringToTransType(_originalTransactionType);
            }
            set { _originalTransactionType = Common.ParseTransTypeToString(value); }
        }

        public AmountRsp AmountInformation
        {
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        public AccountRsp AccountInformation
        {
            get { return _accountInformation; }
            set { _accountInformation = value; }
        }

        public TraceRsp TraceInformation
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }

       

        public CashierRsp CashierInformation
        {
            get { return _cashierInformation; }
            set { _cashierInformation = value; }
        }

        public CommercialRsp CommercialInformation
        {
            get { return _commercialInformation; }
            set { _commercialInformation = value; }
        }

        public CheckRsp CheckInformation
        {
            get { return _checkInformation; }
            set { _checkInformation = value; }
        }

        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set { _restaurant = value; }
        }

        public ReportTransInfo ReportTransInfo
        {
            get { return _reportTransInfo; }
            set { _reportTransInfo = value; }
        }

        public CardInfo CardInfo
        {
            get { return _cardInfo; }
            set { _cardInfo = value; }
        }

        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        public ReportEmvTag ReportEmvTag
        {
            get { return _reportEmvTag; }
            set { _reportEmvTag = value; }
        }

        public FleetCard FleetCard
        {
            get { return _fleetCard; }
            set { _fleetCard = value; }
        }

        public TorRsp TorInformation
        {
            get { return _torInformation; }
            set { _torInformation = value; }
        }
        #endregion
    }
}
