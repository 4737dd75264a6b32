/*
 * Turns a credit request into a framed byte message, and parses the framed text of a credit
 * response back into objects. The caller fills DoCreditReq through its properties. Pack then asks
 * each nested request object for its text and joins the results in a fixed order, with FS
 * separators, between STX and ETX. It appends an LRC byte computed over everything after STX. The
 * six optional groups are emitted only when non-null, joined with US inside one additional-info
 * field. DoCreditRsp.UnPack runs the other way: it drops fixed leading and trailing characters,
 * splits on FS and hands each positional field to the matching nested response object.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;
namespace POSLink2.Transaction
{
    #region DoCredit req&rsp class
    [Guid("4B87EEF9-D707-4283-8365-6FD62A0D7D5A")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoCreditReq : Request
    {
        /// <summary>
        /// Strings start empty, and every group that Pack calls into without a null check is
        /// created here, so a new request can be packed at once; the six additional-info groups are
        /// left null, which MakeAdditionalInfo reads as absent.
        /// </summary>
        public DoCreditReq()
        {
            _transactionType = "";
            _continuousScreen = "";
            _posEchoData = "";
            _amountInformation = new AmountReq();
            _accountInformation = new AccountReq();
            _traceInformation = new TraceReq();
            _avsInformation = new AvsReq();
            _cashierInformation = new CashierReq();
            _commercialInformation = new CommercialReq();
            _motoECommerceInformation = new MotoECommerceReq();
            _lodging = new Lodging();
            _autoRental = new AutoRental();
            _hostCredential = new HostCredential();
        }

        /// <summary>
        /// Fields are positional: each FS is appended whether or not the group before it produced
        /// text, so an unset group still takes its slot and later fields keep their index. The
        /// result has 16 FS-separated fields: T00, 1.62, transaction type, amount, account, trace,
        /// AVS, cashier, commercial, MOTO/e-commerce, additional info, echo data, continuous
        /// screen, lodging, auto rental and host credential. Inserting or reordering a line here
        /// shifts every later field.
        /// </summary>
        internal Byte[] Pack()
        {
            string pack = "";
            pack += Common.STX;
            pack += "T00";
            pack += Common.FS;
            pack += "1.62";
            pack += Common.FS;
            pack += _transactionType;
            pack += Common.FS;
            pack += _amountInformation.MakeAmountRequestInfo();
            pack += Common.FS;
            // Has to run before MakeAccountRequestInfo so the account text sees the request-level
            // TransactionBehavior; it overwrites any value set directly on AccountInformation,
            // null included, and the assignment stays on that AccountReq object after Pack
            // returns.
            _accountInformation.TransactionBehavior = _transactionBehavior;
            pack += _accountInformation.MakeAccountRequestInfo();
            pack += Common.FS;
            // The same Original is handed to the trace block here and serialised again into the
            // additional-info field, so one Original value reaches two places in the frame.
            pack += _traceInformation.MakeTraceRequestInfo(_original);
            pack += Common.FS;
            pack += _avsInformation.MakeAvsRequestInfo();
            pack += Common.FS;
            pack += _cashierInformation.MakeCashierRequestInfo();
            pack += Common.FS;
            pack += _commercialInformation.MakeCommercialCardInfo();
            pack += Common.FS;
            pack += _motoECommerceInformation.MakeMotoECommerceRequestInfo();
            pack += Common.FS;
            pack += MakeAdditionalInfo();
            pack += Common.FS;
            pack += _posEchoData;
            pack += Common.FS;
            pack += _continuousScreen;
            pack += Common.FS;
            pack += _lodging.MakeLodgingInfo();
            pack += Common.FS;
            pack += _autoRental.MakeAutoRentalInfo();
            pack += Common.FS;
            pack += _hostCredential.MakeHostCredentialInfo();
            pack += Common.ETX;

            // Substring(1, ...) drops the leading STX, so the LRC is computed over the text from
            // T00 through ETX; STX goes back in below as a raw byte. UTF-8 turns a non-ASCII
            // character into several bytes, so CommData can be longer than the character count.
            Byte[] CommData = Encoding.GetEncoding("utf-8").GetBytes(pack.Substring(1,pack.Length-1));
            Byte Lrc = Common.CreateLrc(CommData);

            // The layout is STX, the encoded text, then the LRC; for example, 39 bytes of CommData
            // give a 41-byte array with CommData at indexes 1 to 39 and the LRC at index 40.
            Byte[] sendData = new Byte[CommData.Length + 2];
            sendData[0] = Common.ByteSTX;
            Array.Copy(CommData, 0, sendData, 1, CommData.Length);
            sendData[CommData.Length + 1] = Lrc;

            return sendData;
        }

        /// <summary>
        /// Each non-null group adds its text followed by US, in the fixed order restaurant,
        /// transaction behavior, host gateway, original, fleet card, multi-merchant; a null group
        /// adds nothing, so with all six null the joined text is empty. Example: with only
        /// Restaurant and Original set, the text is restaurant text, US, original text, US before
        /// the final call.
        /// </summary>
        private string MakeAdditionalInfo()
        {
            string str = "";
            if (_restaurant != null)
            {
                str += _restaurant.MakeRestaurantInfo();
                str += Common.US;
            }

            if (_transactionBehavior != null)
            {
                str += _transactionBehavior.MakeTransactionBehavior();
                str += Common.US;
            }

            if (_hostGateway != null)
            {
                str += _hostGateway.MakeHostGateway();
                str += Common.US;
            }

            if (_original != null)
            {
                str += _original.MakeOriginal();
                str += Common.US;
            }

            if (_fleetCard != null)
            {
                str += _fleetCard.MakeFleetCard();
                str += Common.US;
            }

            if (_multiMerchant != null)
            {
                str += _multiMerchant.MakeMultiMerchant();
                str += Common.US;
            }

            // The separator is passed as a one-character string built from Common.US, and the
            // return value of Common.RemoveUslessSeparator, not the raw join, becomes the
            // additional-info field.
            String REMOVEuslessSeparator = "";
            REMOVEuslessSeparator += Common.US;

            str=Common.RemoveUslessSeparator(str, REMOVEuslessSeparator);

            return str;
        }

        //credit request data
        public TransType TransactionType
        {
            // The enum is kept as the string from Common.ParseTransTypeToString and parsed back on
            // read, so Pack writes the stored string as is; until first set it is the empty string
            // from the constructor.
            set
            {
                _transactionType = Common.ParseTransTypeToString(value);
            }
            get
            {
                return Common.ParseStringToTransType(_transactionType);
            }
        }

        public AmountReq AmountInformation
        {
            set
            {
                _amountInformation = value;
            }
            get
            {
                return _amountInformation;
            }
        }

        /// <summary>
        /// Pack writes TransactionBehavior into this object, so an AccountReq shared by two
        /// requests carries whichever value the last Pack assigned.
        /// </summary>
        public AccountReq AccountInformation
        {
            set
            {
                _accountInformation = value;
            }
            get
            {
                return _accountInformation;
            }
        }

        public TraceReq TraceInformation
        {
            set
            {
                _traceInformation = value;
            }
            get
            {
                return _traceInformation;
            }
        }

        public AvsReq AvsInformation
        {
            set
            {
                _avsInformation = value;
            }
            get
            {
                return _avsInformation;
            }
        }

        public CashierReq CashierInformation
        {
            set
            {
                _cashierInformation = value;
            }
            get
            {
                return _cashierInformation;
            }
        }

        public CommercialReq CommercialInformation
        {
            set
            {
                _commercialInformation = value;
            }
            get
            {
                return _commercialInformation;
            }
        }

        public MotoECommerceReq MotoECommerceInformation
        {
            set
            {
                _motoECommerceInformation = value;
            }
            get
            {
                return _motoECommerceInformation;
            }
        }

        /// <summary>
        /// Null by default; leaving it null drops the restaurant part from the additional-info
        /// field.
        /// </summary>
        public Restaurant Restaurant
        {
            set
            {
                _restaurant = value;
            }
            get
            {
                return _restaurant;
            }
        }

        /// <summary>
        /// Read at Pack time in two places: it is copied onto AccountInformation and serialised
        /// into the additional-info field.
        /// </summary>
        public TransactionBehavior TransactionBehavior
        {
            set
            {
                _transactionBehavior = value;
            }
            get
            {
                
                return _transactionBehavior;
            }
        }

        public HostGateway HostGateway
        {
            set
            {
                _hostGateway = value;
            }
            get
            {
                return _hostGateway;
            }
        }

        /// <summary>
        /// Read at Pack time by the trace block and by the additional-info field, so setting it
        /// changes both.
        /// </summary>
        public Original Original
        {
            set
            {
                _original = value;
            }
            get
            {
                return _original;
            }
        }


        public FleetCard FleetCard
        {
            set
            {
                _fleetCard = value;
            }
            get
            {
                return _fleetCard;
            }
        }

        public MultiMerchant MultiMerchant
        {
            set
            {
                _multiMerchant = value;
            }
            get
            {
                return _multiMerchant;
            }
        }


        /// <summary>
        /// Written into its own FS-separated field as given; an empty string leaves the slot empty
        /// but still present.
        /// </summary>
        public String PosEchoData
        {
            set
            {
                _posEchoData = value;
            }
            get
            {
                return _posEchoData;
            }
        }

        public String ContinuousScreen
        {
            set
            {
                _continuousScreen = value;
            }
            get
            {
                return _continuousScreen;
            }
        }

        /// <summary>
        /// Lodging, AutoRental and HostCredential are dereferenced by Pack without a null check, so
        /// assigning null to any of them makes Pack throw NullReferenceException.
        /// </summary>
        public Lodging Lodging
        {
            set { _lodging = value; }
            get { return _lodging; }
        }

        public AutoRental AutoRental
        {
            set { _autoRental = value; }
            get { return _autoRental; }
        }

        public HostCredential HostCredential
        {
            set { _hostCredential = value; }
            get { return _hostCredential; }
        }

        /// <summary>
        /// Holds the string form of the transaction type, not the enum.
        /// </summary>
        private string _transactionType;
        private AmountReq _amountInformation;
        private AccountReq _accountInformation;
        private TraceReq _traceInformation;
        private AvsReq _avsInformation;
        private CashierReq _cashierInformation;
        private CommercialReq _commercialInformation;
        private MotoECommerceReq _motoECommerceInformation;
        /// <summary>
        /// _restaurant through _multiMerchant start null and are optional; the remaining reference
        /// fields are created by the constructor.
        /// </summary>
        private Restaurant _restaurant;
        private TransactionBehavior _transactionBehavior;
        private HostGateway _hostGateway;
        private Original _original;
        private FleetCard _fleetCard;
        private MultiMerchant _multiMerchant;
        private string _posEchoData;
        private string _continuousScreen;
        private Lodging _lodging;
        private AutoRental _autoRental;
        private HostCredential _hostCredential;
    }

    /// <summary>
    /// Holds one parsed credit response: the nested response objects are created once in the
    /// constructor and refilled in place by each UnPack, while the six additional-info groups are
    /// replaced by new references on every parse.
    /// </summary>
    [Guid("10AC01F2-7CAE-48BB-9F59-D3915DB69627")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoCreditRsp : Response
    {
        public DoCreditRsp()
        {
            _hostInformation = new HostRsp();
            _amountInformation = new AmountRsp();
            _accountInformation = new AccountRsp();
            _traceInformation = new TraceRsp();
            _avsInformation = new AvsRsp();
            _commercialInformation = new CommercialRsp();
            _motoECommerceInformation = new MotoECommerceRsp();
            _vasInformation = new VasRsp();
            _torInformation = new TorRsp();
            _hostCredentialInformation = new HostCredentialRsp();
        }

        /// <summary>
        /// Returns false when the decoded text is shorter than 5 characters, and true once every
        /// field below has been assigned.
        /// </summary>
        internal bool UnPack(Byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one character, so the character offsets below
            // match byte offsets in the buffer.
            string res = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // Keeps Substring(3, Length - 5) from getting a negative length: 5 characters give an
            // empty body, while 4 would throw.
            if (res.Length < 5)
                return false;

            // Drops the first 3 and last 2 characters; for example, a 25-character text keeps
            // indexes 3 to 22, a 20-character body.
            res = res.Substring(3, res.Length - 5); ;
            // Indexes 0 and 1 are not read, and the reads up to rspFS[16] rely on FillStringArray
            // returning at least 17 entries, or indexing throws.
            string[] rspFS = Common.FillStringArray(res.Split(Common.FSChar));

            _responseCode = rspFS[2];
            _responseMessage = rspFS[3];
            _hostInformation.UnPack(rspFS[4]);
            _transactionType = rspFS[5];
            _amountInformation.UnPack(rspFS[6]);
            _accountInformation.UnPack(rspFS[7]);
            _traceInformation.UnPack(rspFS[8]);
            _avsInformation.UnPack(rspFS[9]);
            _commercialInformation.UnPack(rspFS[10]);
            _motoECommerceInformation.UnPack(rspFS[11]);
            // Index 12 carries several groups at once, so it goes to GetAdditionalInfo instead of
            // a single nested object.
            GetAdditionalInfo(rspFS[12]);
            _vasInformation.UnPack(rspFS[13]);
            _torInformation.UnPack(rspFS[14]);
            // Kept as raw text with no further parsing.
            _payloadData = rspFS[15];
            _hostCredentialInformation.UnPack(rspFS[16]);
            return true;
        }

        /// <summary>
        /// A new AdditionalInfoRspSplit is built on every call and all six groups are copied from
        /// it unconditionally, so values from an earlier parse never survive, whatever the splitter
        /// returns for an empty field.
        /// </summary>
        internal void GetAdditionalInfo(string data)
        {
            AdditionalInfoRspSplit _splitinstance = new AdditionalInfoRspSplit();
            _splitinstance.Unpack(data);

            _restaurant = _splitinstance.Restaurant;
            _paymentTransInfo = _splitinstance.PaymentTransInfo;
            _cardInfo = _splitinstance.CardInfo;
            _multiMerchant = _splitinstance.MultiMerchant;
            _paymentEmvTag = _splitinstance.PaymentEmvTag;
            _fleetCard = _splitinstance.FleetCard;

        }

        /// <summary>
        /// Returns false for every buffer without reading it; this type is filled by UnPack.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }

        //Response data
        public HostRsp HostInformation
        {
            set
            {
                _hostInformation = value;
            }
            get
            {
                return _hostInformation;
            }
        }

        /// <summary>
        /// Converts the raw text taken from index 5 through Common.ParseStringToTransType, and the
        /// setter stores the reverse conversion.
        /// </summary>
        public TransType TransactionType
        {
            set
            {
                _transactionType = Common.ParseTransTypeToString(value);
            }
            get
            {
                return Common.ParseStringToTransType(_transactionType);
            }
        }

        public AmountRsp AmountInformation
        {
            set
            {
                _amountInformation = value;
            }
            get
            {
                return _amountInformation;
            }
        }

        public AccountRsp AccountInformation
        {
            set
            {
                _accountInformation = value;
            }
            get
            {
                return _accountInformation;
            }
        }

        public TraceRsp TraceInformation
        {
            set
            {
                _traceInformation = value;
            }
            get
            {
                return _traceInformation;
            }
        }

        public AvsRsp AvsInformation
        {
            set
            {
                _avsInformation = value;
            }
            get
            {
                return _avsInformation;
            }
        }

        public CommercialRsp CommercialInformation
        {
            set
            {
                _commercialInformation = value;
            }
            get
            {
                return _commercialInformation;
            }
        }

        public MotoECommerceRsp MotoECommerceInformation
        {
            set
            {
                _motoECommerceInformation = value;
            }
            get
            {
                return _motoECommerceInformation;
            }
        }

        /// <summary>
        /// This and the next five additional-info properties are null until UnPack runs, and
        /// afterwards hold whatever AdditionalInfoRspSplit exposed.
        /// </summary>
        public Restaurant Restaurant
        {
            set
            {
                _restaurant = value;
            }
            get
            {
                return _restaurant;
            }
        }

        public PaymentTransInfo PaymentTransInfo
        {
            set { _paymentTransInfo = value; }
            get
            {
                return _paymentTransInfo;
            }
        }

        public CardInfo CardInfo
        {
            set { _cardInfo = value; }
            get
            {
                return _cardInfo;
            }
        }

        public MultiMerchant MultiMerchant
        {
            set { _multiMerchant = value; }
            get
            {
                return _multiMerchant;
            }
        }

        public PaymentEmvTag PaymentEmvTag
        {
            set { _paymentEmvTag = value; }
            get
            {
                return _paymentEmvTag;
            }
        }

        public FleetCard FleetCard
        {
            set { _fleetCard = value; }
            get
            {
                return _fleetCard;
            }
        }

        public VasRsp VasInformation
        {
            set { _vasInformation = value; }
            get
            {
                return _vasInformation;
            }
        }

        public TorRsp TorInformation
        {
            set { _torInformation = value; }
            get
            {
                return _torInformation;
            }
        }

        public String PayloadData
        {
            set { _payloadData = value; }
            get
            {
                return _payloadData;
            }
        }

        public HostCredentialRsp HostCredentialInformation
        {
            set { _hostCredentialInformation = value; }
            get
            {
                return _hostCredentialInformation;
            }
        }

        /// <summary>
        /// Sub-objects created by the constructor are reused across UnPack calls, while the string
        /// fields and additional-info groups are reassigned each time.
        /// </summary>
        private HostRsp _hostInformation;
        private string _transactionType;
        private AmountRsp _amountInformation;
        private AccountRsp _accountInformation;
        private TraceRsp _traceInformation;
        private AvsRsp _avsInformation;
        private CommercialRsp _commercialInformation;
        private MotoECommerceRsp _motoECommerceInformation;
        private Restaurant _restaurant;
        private PaymentTransInfo _paymentTransInfo;
        private CardInfo _cardInfo;
        private MultiMerchant _multiMerchant;
        private PaymentEmvTag _paymentEmvTag;
        private FleetCard _fleetCard;
        private VasRsp _vasInformation;
        private TorRsp _torInformation;
        private String _payloadData;
        private HostCredentialRsp _hostCredentialInformation;
    }
    #endregion
}
