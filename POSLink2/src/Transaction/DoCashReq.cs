using POSLink2.Const;
using POSLink2.Util;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Transaction
{
    /// <summary>
    /// Request message parameter of DoCash API
    /// </summary>
    [ComVisible(true)]
    [Guid("0D39465D-D7EB-4CFA-A724-8A063F5CC3EB")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoCashReq : Request
    {
        /// <summary>
        /// Kept as the wire string because Pack concatenates it directly. The TransactionType
        /// property converts to and from the enum.
        /// </summary>
        private string _transactionType;    // M / 1AN
        private AmountReq _amountInformation;   // M / AmountReq

        // 1. Trace information
        private TraceReq _traceInformation;     // M / TraceReq

        // 2. Cashier information
        private CashierReq _cashierInformation;   // O/ CashierReq

        // 701. Restaurant information
        private Restaurant _restaurant;         // O/ Restaurant

        // 706. Transaction behavior
        private TransactionBehavior _transactionBehavior;    // O/ TransactionBehavior
        
        // 707. Host gateway
        private HostGateway _hostGateway;   // O / HostGateway

        // 708. Original transaction
        private Original _original;         // O / Original

        // 709. Fleet card
        private FleetCard _fleetCard;       // O / FleetCard

        // 710. Multimerchant
        private MultiMerchant _multiMerchant;       // O / MultiMerchant

        // 20. POS echo data
        private string _posEchoData;          // O / 1AN256 / Ns=0 / FS

        // 22. Continuous screen command
        private string _continuousScreen;       // O / Ans / Ns=1

        // 23. Host credential information
        private HostCredential _hostCredential;           // O / HostCredential / _.

        /// <summary>
        /// 初始化此類別參數變數
        /// Init parameter of this class
        /// </summary>
        public DoCashReq() 
        {
            // Amount, trace, cashier and host credential start as empty objects because Pack calls
            // each of them unconditionally. The additional-info sections stay null, which means
            // they are left out.
            _transactionType = string.Empty;
            _continuousScreen = string.Empty;
            _posEchoData = string.Empty;
            _amountInformation = new AmountReq();
            _traceInformation = new TraceReq();
            _cashierInformation = new CashierReq();
            _hostCredential = new HostCredential();
        }

        /// <summary>
        /// 將DoCash-Rq物件依照Host規範組合成Message
        /// Combile the parmeters to POSLink Message which request from client.
        /// </summary>
        /// <returns></returns>
        internal byte[] Pack()
        {
            string content = "";
            // The STX character is cut off before encoding and written as raw byte 2 at buffer[0]
            // instead.
            content += "\u0002";
            content += "T10";
            content += "\u001C";
            content += "1.62";
            content += "\u001C";
            // Every FS is written even when the segment after it is empty, so later fields never
            // shift position.
            content += _transactionType;
            content += "\u001C";
            content += _amountInformation.MakeAmountRequestInfo();
            content += "\u001C";
            // _original is given to the trace segment here. When it is set, it is also written as
            // its own section inside the additional info.
            content += _traceInformation.MakeTraceRequestInfo(_original);
            content += "\u001C";
            content += _cashierInformation.MakeCashierRequestInfo();
            content += "\u001C";
            // All optional sections share this single FS field and are joined inside it by US.
            content += MakeAdditionalInfo();
            content += "\u001C";
            content += _posEchoData;
            content += "\u001C";
            content += _continuousScreen;
            content += "\u001C";
            content += _hostCredential.MakeHostCredentialInfo();
            content += "\u0003";
            // The LRC covers everything after STX, through ETX. Non-ASCII text, for example in
            // PosEchoData, takes several UTF-8 bytes, so sizes below are byte counts.
            byte[] contentBytes = Encoding.GetEncoding("utf-8").GetBytes(content.Substring(1, content.Length-1));
            byte LRC = Common.CreateLrc(contentBytes);
            // Buffer = 1 Byte STX + Content Bytes + 1 Byte LRC
            byte[] buffer = new byte[contentBytes.Length + 2];
            buffer[0] = 2;
            System.Array.Copy(contentBytes, 0, buffer, 1, contentBytes.Length);
            // Example: 50 content bytes give a 52-byte buffer, with STX at 0, content at 1..50 and
            // LRC at 51.
            buffer[contentBytes.Length + 1] = LRC;
            return buffer;
        }

        /// <summary>
        /// Builds the additional-info field from the non-null sections in fixed order: restaurant,
        /// transaction behavior, host gateway, original, fleet card, multi-merchant. Each section
        /// is followed by a US. A null section adds nothing, not even its separator, so with none
        /// set the string is empty.
        /// </summary>
        private string MakeAdditionalInfo()
        {
            string AdditonalInfo = string.Empty;
            if (_restaurant != null)
            {
                AdditonalInfo += _restaurant.MakeRestaurantInfo();
                AdditonalInfo += "\u001F";
            }
            if (_transactionBehavior != null)
            {
                AdditonalInfo += _transactionBehavior.MakeTransactionBehavior();
                AdditonalInfo += "\u001F";
            }

            if (_hostGateway != null)
            {
                AdditonalInfo += _hostGateway.MakeHostGateway();
                AdditonalInfo += "\u001F";
            }

            if (_original != null)
            {
                AdditonalInfo += _original.MakeOriginal();
                AdditonalInfo += "\u001F";
            }
            if (_fleetCard != null)
            {
                AdditonalInfo += _fleetCard.MakeFleetCard();
                AdditonalInfo += "\u001F";
            }

            if (_multiMerchant != null)
            {
                AdditonalInfo += _multiMerchant.MakeMultiMerchant();
                AdditonalInfo += "\u001F";
            }

            // This must be the same separator appended after each section above.
            string rusult = "\u001F";
            //Remove USELESS SEPARATOR
            AdditonalInfo = Common.RemoveUslessSeparator(AdditonalInfo, rusult);
            return AdditonalInfo;
        }

        /// <summary>
        /// Transaction type. <see cref="Const.TransType"/>
        /// </summary>
        public TransType TransactionType
        {
            get { return Common.ParseStringToTransType(_transactionType); }
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// Amount related information <see cref="Util.AmountReq"/>
        /// </summary>
        public AmountReq AmountInformation
        {
            // Pack dereferences this without a null check, so null is accepted here but makes Pack
            // throw.
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        /// <summary>
        /// Trace information <see cref="Util.TraceReq"/>
        /// </summary>
        public TraceReq TraceInformation
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }

        /// <summary>
        /// Cashier information <see cref="Util.CashierReq"/>
        /// </summary>
        public CashierReq CashierInformation
        {
            get { return _cashierInformation; }
            set { _cashierInformation = value; }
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
        /// Transaction Behavior <see cref="Util.TransactionBehavior"/>
        /// </summary>
        public TransactionBehavior TransactionBehavior
        {
            get { return _transactionBehavior; }
            set { _transactionBehavior = value; }
        }

        /// <summary>
        /// Host gateway <see cref="Util.HostGateway"/>
        /// </summary>
        public HostGateway HostGateway
        {
            get { return _hostGateway; }
            set { _hostGateway = value; }
        }

        /// <summary>
        /// Original transaction information <see cref="Util.Original"/>
        /// </summary>
        public Original Original
        {
            get { return _original; }
            set { _original = value; }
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
        /// Multi Merchant <see cref="Util.MultiMerchant"/>
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// POS Echo data. ex: "POS提供的Data" 使用1AN表示，最大長度 256.
        /// </summary>
        public string PosEchoData
        {
            get { return _posEchoData; }
            set { _posEchoData = value; }
        }

        /// <summary>
        /// "Continous display at POS for MadaPay or Cafe"
        /// </summary>
        public string ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }

        /// <summary>
        /// Host Credential Information <see cref="Util.HostCredential"/>
        /// </summary>
        public HostCredential HostCredential
        {
            get { return _hostCredential; }
            set { _hostCredential = value; }
        }
    }
}
