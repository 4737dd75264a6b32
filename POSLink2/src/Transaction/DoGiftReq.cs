using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Transaction
{
    /// <summary>
    /// Transaction: use for add value to gift card ,redeem ,reload ,refund , void
    /// Gift Card:   Check Balance allows the operator to inquire about an account's balance only. Balance rebates 
    ///              are only available on selected processors. Active provides the operator the ability to activate 
    ///              accounts on the gift card system. If configured, an activation fee may be charged upon activation. 
    ///              Deactivate allows an operator to deactivate an open gift gift card account. This transaction places 
    ///              an account in the closed state. Redeem allows an operator to reduce the balance of a gift card 
    ///              account by a specific dollar amount.  Reload allows an operator to add value to an open gift card 
    ///              account, or change the balance directly. Refund allows the operator to refund funds back to a gift 
    ///              card, the same way credit refunds work, if the refund limit is not exceeded.  Operators can only 
    ///              refund redeem or reload transactions if credit refunds are enabled.  Cancel allows an operator to 
    ///              negate the redeem, reload or refund for the specified reference number.  Refund fee can be charged 
    ///              for reissuing a new gift card.
    ///              Note: DoGift is no longer supported from TPA version 1.18.
    /// </summary>
    [ComVisibleAttribute(true), GuidAttribute("81D62D80-B7D9-4DFC-B738-8CE2108D31E3"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoGiftReq : Request
    {
        /// <summary>
        /// Transaction Type of Request.
        /// </summary>
        private string _transactionType;

        /// <summary>
        /// Amount Information of Request.
        /// </summary>
        private AmountReq _amountInformation;

        /// <summary>
        /// Account Information of Request.
        /// </summary>
        private AccountReq _accountInformation;

        /// <summary>
        /// Trace Information of Request.
        /// </summary>
        private TraceReq _traceInformation;

        /// <summary>
        /// Cashier Information of Request.
        /// </summary>
        private CashierReq _cashierInformation;

        /// <summary>
        /// Restaurant of Request.
        /// </summary>
        private Restaurant _restaurant;

        /// <summary>
        /// TransactionBehavior of Request.
        /// </summary>
        private TransactionBehavior _transactionBehavior;

        /// <summary>
        /// Host Gateway of Request.
        /// </summary>
        private HostGateway _hostGateway;

        /// <summary>
        /// Original of Request.
        /// </summary>
        private Original _original;

        /// <summary>
        /// FleetCard of Request.
        /// </summary>
        private FleetCard _fleetCard;

        /// <summary>
        /// Multimerchant of Request.
        /// </summary>
        private MultiMerchant _multiMerchant;

        /// <summary>
        /// POS Echo Data of Request.
        /// </summary>
        private string _posEchoData;

        /// <summary>
        /// Continuous Screen of Request.
        /// </summary>
        private string _continuousScreen;

        /// <summary>
        /// Host Credential of Request.
        /// </summary>
        private HostCredential _hostCredential;

        /// <summary>
        /// Construct Function
        /// </summary>
        public DoGiftReq()
        {
            // Strings start empty so their getters never return null before being set. An unset
            // value is packed as an empty field.
            _transactionType = "";
            _continuousScreen = "";
            _posEchoData = "";
            // Pack calls these five objects without a null check, so they must stay non-null. The
            // optional parts start null and are left out of the additional info until set.
            _amountInformation = new AmountReq();
            _accountInformation = new AccountReq();
            _traceInformation = new TraceReq();
            _cashierInformation = new CashierReq();
            _hostCredential = new HostCredential();
        }

        /// <summary>
        /// Set or get transacion type.
        /// </summary>
        public TransType TransactionType
        {
            get { return Common.ParseStringToTransType(_transactionType); }
            // The type is stored in wire form because Pack writes _transactionType directly. A
            // type that was never set packs as an empty field.
            set { _transactionType = Common.ParseTransTypeToString(value); }
        }

        /// <summary>
        /// Set or get amount information.
        /// </summary>
        public AmountReq AmountInformation
        {
            get { return _amountInformation; }
            set { _amountInformation = value; }
        }

        /// <summary>
        /// Set or get account information.
        /// </summary>
        public AccountReq AccountInformation
        {
            get { return _accountInformation; }
            set { _accountInformation = value; }
        }

        /// <summary>
        /// Set or get trace information.
        /// </summary>
        public TraceReq TraceInformation
        {
            get { return _traceInformation; }
            set { _traceInformation = value; }
        }

        /// <summary>
        /// Set or get cashier information.
        /// </summary>
        public CashierReq CashierInformation
        {
            get { return _cashierInformation; }
            set { _cashierInformation = value; }
        }

        /// <summary>
        /// Set or get restaurant of Request.
        /// </summary>
        public Restaurant Restaurant
        {
            get { return _restaurant; }
            set { _restaurant = value; }
        }

        /// <summary>
        /// Set or get transactionBehavior of Request.
        /// </summary>
        public TransactionBehavior TransactionBehavior
        {
            get { return _transactionBehavior; }
            set { _transactionBehavior = value; }
        }

        /// <summary>
        /// Set or get hostGateway of Request.
        /// </summary>
        public HostGateway HostGateway
        {
            get { return _hostGateway; }
            set { _hostGateway = value; }
        }

        /// <summary>
        /// Set or get original of Request.
        /// </summary>
        public Original Original
        {
            get { return _original; }
            set { _original = value; }
        }

        /// <summary>
        /// Set or get fleetCard of Request.
        /// </summary>
        public FleetCard FleetCard
        {
            get { return _fleetCard; }
            set { _fleetCard = value; }
        }

        /// <summary>
        /// Set or get multiMerchant of Request.
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        /// <summary>
        /// Set or get posEchoData of Request.
        /// </summary>
        public string PosEchoData
        {
            get { return _posEchoData; }
            set { _posEchoData = value; }
        }

        /// <summary>
        /// Set or get continuousScreen of Request.
        /// </summary>
        public string ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }

        /// <summary>
        /// Set or get Host Credential of Request.
        /// </summary>
        public HostCredential HostCredential
        {
            get { return _hostCredential; }
            set { _hostCredential = value; }
        }

        /// <summary>
        /// Pack with ASCII version.
        /// </summary>
        /// <returns>Return byte array of package.</returns>
        internal byte[] Pack()
        {
            // The frame is STX, then FS-separated fields in fixed order, then ETX and one LRC
            // byte. The order is command, version, type, amount, account, trace, cashier,
            // additional info, echo data, continuous screen and host credential. Fields are
            // located by position, so an empty field still needs its FS.
            string messagePack;

            messagePack = "";


            //add stx
            messagePack += (char)ControlCode.STX;

            //add Command Code
            messagePack += "T06";
            messagePack += (char)MessageDelimiter.FS;

            //add Version
            messagePack += "1.62";
            messagePack += (char)MessageDelimiter.FS;

            //add Transaction Type
            messagePack += _transactionType;
            messagePack += (char)MessageDelimiter.FS;

            //add Amount Information
            messagePack += _amountInformation.MakeAmountRequestInfo();
            messagePack += (char)MessageDelimiter.FS;

            //add Account Information
            _accountInformation.TransactionBehavior = _transactionBehavior;
            // The account object was just handed this request's TransactionBehavior, so its
            // section reflects the current value. The same behavior is also packed again into the
            // additional info.
            messagePack += _accountInformation.MakeAccountRequestInfo();
            messagePack += (char)MessageDelimiter.FS;

            //add Trace Information
            messagePack += _traceInformation.MakeTraceRequestInfo(_original);
            messagePack += (char)MessageDelimiter.FS;

            //add Cashier Information
            messagePack += _cashierInformation.MakeCashierRequestInfo();
            messagePack += (char)MessageDelimiter.FS;

            //add Additional Information
            messagePack += MakeAdditionalInfo();
            messagePack += (char)MessageDelimiter.FS;

            //add pos echo data
            messagePack += _posEchoData;
            messagePack += (char)MessageDelimiter.FS;

            //add continues screen			
            messagePack += _continuousScreen;
            // Host credential is the last field, so no FS follows it and ETX comes next.
            messagePack += (char)MessageDelimiter.FS;

            //add Host Credential
            messagePack += _hostCredential.MakeHostCredentialInfo();

            // Add ETX
            messagePack += (char)ControlCode.ETX;

            // Create byte array of data to LRC
            byte[] lrcData = Encoding.GetEncoding("utf-8").GetBytes(messagePack.Substring(1, messagePack.Length - 1));

            // create lrc
            byte lrc = Common.CreateLrc(lrcData);

            // final package
            byte[] buffer = new byte[lrcData.Length + 2];
            // The LRC covers everything after STX up to and including ETX, and STX is written back
            // here on its own. The buffer is sized from the UTF-8 byte count rather than the
            // string length, because a non-ASCII char can take several bytes. For example, 40 data
            // bytes give a 42-byte buffer with STX at 0 and the data at 1 to 40.
            buffer[0] = (byte)ControlCode.STX;

            Array.Copy(lrcData, 0, buffer, 1, lrcData.Length);

            // The LRC byte goes last, at index lrcData.Length + 1, which is 41 in that example.
            buffer[lrcData.Length + 1] = lrc;

            return buffer;
        }

        /// <summary>
        /// MakeAdditionalInfo
        /// </summary>
        /// <returns></returns>
        private string MakeAdditionalInfo()
        {
            // Sections are appended in a fixed order, each followed by US. A null section is
            // skipped entirely, and no empty slot is left in its place.
            string additionalInfo = "";

            if (_restaurant != null)
            {
                additionalInfo += _restaurant.MakeRestaurantInfo();
                additionalInfo += (char)MessageDelimiter.US;
            }

            if (_transactionBehavior != null)
            {
                additionalInfo += _transactionBehavior.MakeTransactionBehavior();
                additionalInfo += (char)MessageDelimiter.US;
            }

            if (_hostGateway != null)
            {
                additionalInfo += _hostGateway.MakeHostGateway();
                additionalInfo += (char)MessageDelimiter.US;
            }

            if (_original != null)
            {
                additionalInfo += _original.MakeOriginal();
                additionalInfo += (char)MessageDelimiter.US;
            }

            if (_fleetCard != null)
            {
                additionalInfo += _fleetCard.MakeFleetCard();
                additionalInfo += (char)MessageDelimiter.US;
            }

            if (_multiMerchant != null)
            {
                additionalInfo += _multiMerchant.MakeMultiMerchant();
                additionalInfo += (char)MessageDelimiter.US;
            }

            // Every added section ends with US, so the string ends with US whenever any section
            // was present. With two sections set the input is A, US, B, US. With none set, an
            // empty string is passed.
            string uslessseparator = "";
            uslessseparator += (char)MessageDelimiter.US;
            additionalInfo = Common.RemoveUslessSeparator(additionalInfo, uslessseparator);

            return additionalInfo;
        }

    }
}
