/*
 * Turns an EBT request into a framed byte message, with the same STX, FS, ETX and LRC framing as
 * the credit and debit requests. Pack joins the fields in a fixed order, with the six optional
 * groups joined by US inside one additional-info field. It then encodes everything after STX as
 * UTF-8 and appends the LRC.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;
using POSLink2.Util;
namespace POSLink2.Transaction
{
    #region DoEbt req&rsp class
    [Guid("2C693394-2F22-4D8F-93CD-0E52728AD90D")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoEbtReq : Request
    {
        /// <summary>
        /// Creates only the amount, account, trace, cashier and host-credential objects that Pack
        /// calls into directly; this request has no lodging or auto-rental group, and the
        /// additional-info groups stay null until set.
        /// </summary>
        public DoEbtReq()
        {
            _transactionType = "";
            _continuousScreen = "";
            _posEchoData = "";
            _amountInformation = new AmountReq();
            _accountInformation = new AccountReq();
            _traceInformation = new TraceReq();
            _cashierInformation = new CashierReq();
            _hostCredential = new HostCredential();
        }

        /// <summary>
        /// Produces 11 FS-separated fields: T04, 1.62, transaction type, amount, account, trace,
        /// cashier, additional info, echo data, continuous screen and host credential. Compared
        /// with the debit frame the lodging slot is gone, so host credential directly follows
        /// continuous screen.
        /// </summary>
        internal Byte[] Pack()
        {
            string pack = "";
            pack += Common.STX;
            pack += "T04";
            pack += Common.FS;
            pack += "1.62";
            pack += Common.FS;
            pack += _transactionType;
            pack += Common.FS;
            pack += _amountInformation.MakeAmountRequestInfo();
            pack += Common.FS;
            // Runs before MakeAccountRequestInfo so the account text reflects TransactionBehavior;
            // the value, null included, stays on AccountInformation afterwards.
            _accountInformation.TransactionBehavior = _transactionBehavior;
            pack += _accountInformation.MakeAccountRequestInfo();
            pack += Common.FS;
            // Original feeds both the trace text here and the additional-info field.
            pack += _traceInformation.MakeTraceRequestInfo(_original);
            pack += Common.FS;
            pack += _cashierInformation.MakeCashierRequestInfo();
            pack += Common.FS;
            pack += MakeAdditionalInfo();
            pack += Common.FS;
            pack += _posEchoData;
            pack += Common.FS;
            pack += _continuousScreen;
            pack += Common.FS;
            pack += _hostCredential.MakeHostCredentialInfo();
            pack += Common.ETX;

            // The STX is cut from the encoded span, so the LRC is computed over T04 through ETX.
            // The result is STX, those bytes, then the LRC, for CommData's length plus 2 bytes in
            // all; for example, 50 encoded bytes give a 52-byte message.
            Byte[] CommData = Encoding.GetEncoding("utf-8").GetBytes(pack.Substring(1, pack.Length - 1));
            Byte Lrc = Common.CreateLrc(CommData);

            Byte[] sendData = new Byte[CommData.Length + 2];
            sendData[0] = Common.ByteSTX;
            Array.Copy(CommData, 0, sendData, 1, CommData.Length);
            sendData[CommData.Length + 1] = Lrc;

            return sendData;
        }

        /// <summary>
        /// Joins the non-null groups, each with a trailing US, in the order restaurant, transaction
        /// behavior, host gateway, original, fleet card, multi-merchant; with all of them null the
        /// string is empty before RemoveUslessSeparator sees it.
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

            // The final text is whatever Common.RemoveUslessSeparator returns for the joined
            // string and the one-character US separator.
            String REMOVEuslessSeparator = "";
            REMOVEuslessSeparator += Common.US;

            str = Common.RemoveUslessSeparator(str, REMOVEuslessSeparator);

            return str;
        }

        //ebt request data
        public TransType TransactionType
        {
            // Kept as the text from Common.ParseTransTypeToString and parsed back on read; it is
            // empty until first set.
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
        /// Read twice by Pack: it is copied onto AccountInformation and serialised into the
        /// additional-info field.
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
        /// Must not be null when Pack runs, since Pack calls MakeHostCredentialInfo on it without a
        /// check.
        /// </summary>
        public HostCredential HostCredential
        {
            set { _hostCredential = value; }
            get { return _hostCredential; }
        }

        /// <summary>
        /// _restaurant through _multiMerchant default to null and are skipped when null, while
        /// _transactionType holds text rather than the enum.
        /// </summary>
        private string _transactionType;
        private AmountReq _amountInformation;
        private AccountReq _accountInformation;
        private TraceReq _traceInformation;
        private CashierReq _cashierInformation;
        private Restaurant _restaurant;
        private TransactionBehavior _transactionBehavior;
        private HostGateway _hostGateway;
        private Original _original;
        private FleetCard _fleetCard;
        private MultiMerchant _multiMerchant;
        private string _posEchoData;
        private string _continuousScreen;
        private HostCredential _hostCredential;
    }
    #endregion
}
