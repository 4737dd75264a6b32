using System;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;
using System.Text;

namespace POSLink2.Transaction
{
    /// <summary>
    /// Response message parameter of DoCheck API
    /// </summary>
    [ComVisible(true)]
    [Guid("9AA08F05-CF4B-4586-A4A0-2F91479F501A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoCheckRsp : Response
    {
        /// <summary>
        /// Fields that UnPack fills in place are created in the constructor. The additional-info
        /// sections stay null until GetAdditionalInfo assigns them.
        /// </summary>
        private HostRsp _hostInformation;   // O/ HostRsp
        private string _transactionType;    // M / 1AN

        private AmountRsp _amountInformation; // M/ AmountRsp

        // 301. Check information
        private CheckRsp _checkInformation;     // O/ CheckRsp

        // 1. Trace information
        private TraceRsp _traceInformation;   // M /TraceRsp

        // 701. Restaurant information
        private Restaurant _restaurant;         // O/ Restaurant

        // 10. Payment transaction information
        private PaymentTransInfo _paymentTransInfo; // O/ PaymentTransInfo

        // 24. Card related information
        private CardInfo _cardInfo;     // O/ CardInfo

        // 710. Multimerchant
        private MultiMerchant _multiMerchant;       // O / MultiMerchant

        // 15. Payment EMV tag
        private PaymentEmvTag _paymentEmvTag;   // O / PaymentEmvTag

        // 709. Fleet card
        private FleetCard _fleetCard;       // O / FleetCard

        // Value Added Services
        private VasRsp _vasInformation;     // O / VasRsp

        #region Additional Info
        private TorRsp _torInformation;     // O / TorRsp
        #endregion

        // 12. Host credential Information
        private HostCredentialRsp _hostCredentialInformation;   // O/ HostCredentialRsp

        /// <summary>
        /// Init parameter of this class
        /// </summary>
        public DoCheckRsp() 
        {
            // UnPack calls UnPack on each of these objects, so setting any of them to null through
            // its setter makes a later UnPack throw.
            _hostInformation = new HostRsp();
            _amountInformation = new AmountRsp();
            _checkInformation = new CheckRsp();
            _traceInformation = new TraceRsp();
            _vasInformation = new VasRsp();
            _torInformation = new TorRsp();
            _hostCredentialInformation = new HostCredentialRsp();
        }

        /// <summary>
        /// 依照POSLink Protocol將byte array 轉成 Response parameter
        /// Unpack the response byte array to Response parameters
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 gives one character per byte, so msg.Length equals buffer.Length.
            string msg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Fewer than 5 bytes cannot cover the 3 leading and 2 trailing bytes cut off below,
            // and Substring would throw.
            if(msg.Length < 5)
            {
                return false;
            }
            // Keeps indexes 3 through Length-3. Example: a 20-byte buffer leaves the 15 characters
            // at 3..17.
            msg = msg.Substring(3, msg.Length - 5);
            // Entries 0 and 1 are not read. Indexes up to 12 are read, so at least 13 entries must
            // exist or an IndexOutOfRangeException is thrown.
            string[] splitdata = Common.FillStringArray(msg.Split('\u001C'));
            _responseCode = splitdata[2];
            _responseMessage = splitdata[3];
            _hostInformation.UnPack(splitdata[4]);
            _transactionType = splitdata[5];
            _amountInformation.UnPack(splitdata[6]);
            // The check segment at 7 shifts trace, additional info, VAS, TOR and host credential
            // one position later than in DoCashRsp.
            _checkInformation.UnPack(splitdata[7]);
            _traceInformation.UnPack(splitdata[8]);
            // Index 9 holds all optional sections, joined by US inside one FS field.
            GetAdditionalInfo(splitdata[9]);
            _vasInformation.UnPack(splitdata[10]);
            _torInformation.UnPack(splitdata[11]);
            _hostCredentialInformation.UnPack(splitdata[12]);
            return true;
        }

        /// <summary>
        /// Overwrites all six sections on every call, including values assigned earlier through the
        /// setters.
        /// </summary>
        internal void GetAdditionalInfo(string data)
        {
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
        /// Does not support response in JSON format.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal override bool UnPackJson(byte[] buffer)
        {
            // Always false, so this response is only readable through UnPack.
            return false;
        }

        /// <summary>
        /// Desired host Information <see cref="Util.HostRsp"/>
        /// </summary>
        public HostRsp HostInformation 
        {
            get { return _hostInformation; }
            set { _hostInformation = value; }
        }

        /// <summary>
        /// Transaction type. <see cref="Const.TransType"/>
        /// </summary>
        public TransType TransactionType
        {
            // The wire value stays a string. It is converted to the enum only when the property is
            // read.
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// Amount related information <see cref="Util.AmountRsp"/>
        /// </summary>
        public AmountRsp AmountInformation 
        {
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        /// <summary>
        /// Check information <see cref="Util.CheckRsp"/>
        /// </summary>
        public CheckRsp CheckInformation
        {
            get { return _checkInformation; }
            set { _checkInformation = value; }
        }

        /// <summary>
        /// Trace information <see cref="Util.TraceRsp"/>
        /// </summary>
        public TraceRsp TraceInformation 
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }

        /// <summary>
        /// Restaurant information <see cref="Util.Restaurant"/>
        /// </summary>
        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set { _restaurant = value; }
        }

        /// <summary>
        /// Payment transaction info <see cref="Util.PaymentTransInfo"/>
        /// </summary>
        public PaymentTransInfo PaymentTransInfo
        {
            get { return _paymentTransInfo; }
            set { _paymentTransInfo = value; }
        }

        /// <summary>
        /// Card related information <see cref="Util.CardInfo"/>
        /// </summary>
        public CardInfo CardInfo
        {
            get { return _cardInfo; }
            set { _cardInfo = value; }
        }

        /// <summary>
        /// Multi Merchant <see cref="Util.MultiMerchant"/>
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// Payment EMV Tag <see cref="Util.PaymentEmvTag"/>
        /// </summary>
        public PaymentEmvTag PaymentEmvTag
        {
            get { return _paymentEmvTag; }
            set { _paymentEmvTag = value; }
        }

        /// <summary>
        /// Fleet Card <see cref="Util.FleetCard"/>
        /// </summary>
        public FleetCard FleetCard
        {
            get { return _fleetCard; }
            set { _fleetCard = value; }
        }

        /// <summary>
        /// VAS Information <see cref="Util.VasRsp"/>
        /// </summary>
        public VasRsp VasInformation
        {
            get { return _vasInformation; }
            set { _vasInformation = value; }
        }

        /// <summary>
        /// TOR Information <see cref="Util.TorRsp"/>
        /// </summary>
        public TorRsp TorInformation
        {
            get { return _torInformation; }
            set { _torInformation = value; }
        }

        /// <summary>
        /// Host Credential Information <see cref="Util.HostCredentialRsp"/>
        /// </summary>
        public HostCredentialRsp HostCredentialInformation
        {
            get { return _hostCredentialInformation; }
            set { _hostCredentialInformation = value; }
        }
    }
}
