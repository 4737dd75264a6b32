using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Transaction
{
    /// <summary>
    /// EBT Voucher Sale
    /// EBT Card Balance inquiry
    /// EBT Cash benefits withdrawal
    /// EBT Refund
	/// 
	/// Note: DoEbt is no longer supported from TPA version 1.18.
    /// </summary>
    [ComVisibleAttribute(true), GuidAttribute("FBB7A845-C5D9-4E71-B7E9-7C233C2A4E1C"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoEbtRsp : Response
    {
        /// <summary>
        /// Host Information of Response.
        /// </summary>
        private HostRsp _hostInformation;

        /// <summary>
        /// Transaction Type of Response.
        /// </summary>
        private string _transactionType;

        /// <summary>
        /// Amount Information of Response.
        /// </summary>
        private AmountRsp _amountInformation;

        /// <summary>
        /// Account Information of Response.
        /// </summary>
        private AccountRsp _accountInformation;

        /// <summary>
        /// Trace Information of Response.
        /// </summary>
        private TraceRsp _traceInformation;

        /// <summary>
        /// Restaurant of Response.
        /// </summary>
        private Restaurant _restaurant;

        /// <summary>
        /// PaymentTransInfo of Response.
        /// </summary>
        private PaymentTransInfo _paymentTransInfo;

        /// <summary>
        /// CardInfo of Response.
        /// </summary>
        private CardInfo _cardInfo;

        /// <summary>
        /// MultiMerchant of Response.
        /// </summary>
        private MultiMerchant _multiMerchant;

        /// <summary>
        /// PaymentEmvTag of Response.
        /// </summary>
        private PaymentEmvTag _paymentEmvTag;

        /// <summary>
        /// FleetCard of Response.
        /// </summary>
        private FleetCard _fleetCard;

        /// <summary>
        /// Value Added Service of Response.
        /// </summary>
        private VasRsp _vasInformation;

        /// <summary>
        /// TOR Information of Response.
        /// </summary>
        private TorRsp _torInformation;

        /// <summary>
        /// HOST CREDENTIAL Information of Response.
        /// </summary>
        private HostCredentialRsp _hostCredentialInformation;

        /// <summary>
        /// Construct Function.
        /// </summary>
        public DoEbtRsp()
        {
            // Only these seven parts are created here because UnPack calls their UnPack methods
            // directly. The six additional-info parts stay null until GetAdditionalInfo assigns
            // them.
            _hostInformation = new HostRsp();
            _amountInformation = new AmountRsp();
            _accountInformation = new AccountRsp();
            _traceInformation = new TraceRsp();
            _vasInformation = new VasRsp();
            _torInformation = new TorRsp();
            _hostCredentialInformation = new HostCredentialRsp();
        }


        /// <summary>
        /// Set or get host information.
        /// </summary>
        public HostRsp HostInformation
        {
            get { return _hostInformation; }
            // Setting this to null makes a later UnPack throw, because UnPack calls into the
            // object without a check.
            set { _hostInformation = value; }
        }

        /// <summary>
        /// Set or get transaction type
        /// </summary>
        public TransType TransactionType
        {
            // The type is kept as the raw wire string and converted on every get. This lets UnPack
            // store field 5 unchanged.
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// Set or get amount information
        /// </summary>
        public AmountRsp AmountInformation
        {
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        /// <summary>
        /// Set or get account information
        /// </summary>
        public AccountRsp AccountInformation
        {
            get { return _accountInformation; }
            set { _accountInformation = value; }
        }

        /// <summary>
        /// Set or get trace information
        /// </summary>
        public TraceRsp TraceInformation
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }

        /// <summary>
        /// Set or get restaurant of Response.
        /// </summary>
        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set { _restaurant = value; }
        }

        /// <summary>
        /// Set or get paymentTransInfo of Response.
        /// </summary>
        public PaymentTransInfo PaymentTransInfo
        {
            get { return _paymentTransInfo; }
            set { _paymentTransInfo = value; }
        }

        /// <summary>
        /// Set or get cardInfo of Response.
        /// </summary>
        public CardInfo CardInfo
        {
            get { return _cardInfo; }
            set { _cardInfo = value; }
        }

        /// <summary>
        /// Set or get multiMerchant of Response.
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// Set or get paymentEmvTag of Response.
        /// </summary>
        public PaymentEmvTag PaymentEmvTag
        {
            get { return _paymentEmvTag; }
            set { _paymentEmvTag = value; }
        }

        /// <summary>
        /// Set or get fleetCard of Response.
        /// </summary>
        public FleetCard FleetCard
        {
            get { return _fleetCard; }
            set { _fleetCard = value; }
        }

        /// <summary>
        /// Set or get value added service information.
        /// </summary>
        public VasRsp VasInformation
        {
            get { return _vasInformation; }
            set { _vasInformation = value; }
        }

        /// <summary>
        /// Set or get TOR information.
        /// </summary>
        public TorRsp TorInformation
        {
            get { return _torInformation; }
            set { _torInformation = value; }
        }

        /// <summary>
        /// Set or get Host Credential information.
        /// </summary>
        public HostCredentialRsp HostCredentialInformation
        {
            get { return _hostCredentialInformation; }
            set { _hostCredentialInformation = value; }
        }

        /// <summary>
        /// Unpack
        /// </summary>
        /// <param name="buffer">Specify byte array of data.</param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one char, so character positions below match
            // byte offsets in the buffer.
            string message = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // Substring(3, Length - 5) below needs at least 5 characters. Shorter input returns
            // false instead of throwing and leaves every field unchanged.
            if (message.Length < 5)
            {
                return false;
            }

            // This drops the first 3 and last 2 characters. A 20-character message keeps positions
            // 3 through 17, which is 15 characters.
            message = message.Substring(3, message.Length - 5);
            string[] aryData = message.Split((char)MessageDelimiter.FS);
            // Fields are read by fixed position up to index 12, so the array returned here must
            // hold at least 13 entries. Indexes 0 and 1 are not read.
            aryData = Common.FillStringArray(aryData);

            // Field order is 2 code, 3 message, 4 host, 5 type, 6 amount, 7 account, 8 trace, 9
            // additional info, 10 VAS, 11 TOR and 12 host credential. Moving one field shifts
            // every later index.
            _responseCode = aryData[2];
            _responseMessage = aryData[3];

            _hostInformation.UnPack(aryData[4]);

            _transactionType = aryData[5];
            _amountInformation.UnPack(aryData[6]);
            _accountInformation.UnPack(aryData[7]);
            _traceInformation.UnPack(aryData[8]);

            // Field 9 carries several additional-info parts in one string, so it goes through the
            // splitter instead of a single UnPack call.
            GetAdditionalInfo(aryData[9]);

            _vasInformation.UnPack(aryData[10]);
            _torInformation.UnPack(aryData[11]);
            _hostCredentialInformation.UnPack(aryData[12]);

            return true;
        }

        /// <summary>
        /// GetAdditionalInfo
        /// </summary>
        /// <param name="data">Specify string data</param>
        internal void GetAdditionalInfo(string data)
        {
            // A fresh splitter is used on each call. All six fields are overwritten on every
            // unpack, replacing anything set earlier through the properties.
            AdditionalInfoRspSplit additionalInfoRspSplit = new AdditionalInfoRspSplit();
            additionalInfoRspSplit.Unpack(data);
            _restaurant = additionalInfoRspSplit.Restaurant;
            _paymentTransInfo = additionalInfoRspSplit.PaymentTransInfo;
            _cardInfo = additionalInfoRspSplit.CardInfo;
            _multiMerchant = additionalInfoRspSplit.MultiMerchant;
            _paymentEmvTag = additionalInfoRspSplit.PaymentEmvTag;
            _fleetCard = additionalInfoRspSplit.FleetCard;
        }

        /// <summary>
        /// unpack from json string
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal override bool UnPackJson(byte[] buffer)
        {
            // This always returns false, so the response is read only through UnPack.
            return false;
        }
    }
}
