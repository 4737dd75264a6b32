/*
 * Holds the amounts returned in a response and fills them from one string split on Common.US.
 * UnPack splits it, passes the pieces through Common.FillStringArray and copies 14 positions into
 * the fields, which the public properties then expose. Before UnPack runs, every field is null.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// The GUID fixes the COM class identity, and AutoDual builds the COM interface from the public
    /// properties as declared.
    /// </summary>
    [ComVisible(true)]
    [Guid("FFA41AB9-1168-453C-AA56-576285D1EB5C")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AmountRsp
    {
        private string _approveAmount;
        private string _amountDue;
        private string _tipAmount;
        private string _cashBackAmount;
        private string _merchantFee;
        private string _taxAmount;
        private string _balance1;
        private string _balance2;
        private string _serviceFee;
        private string _transactionRemainingAmount;
        private string _approvedTipAmount;
        private string _approvedCashBackAmount;
        private string _approvedMerchantFee;
        private string _approvedTaxAmount;

        public AmountRsp() { }
        /// <summary>
        /// Positions 0 to 13 are read without guards, so FillStringArray must return at least 14
        /// entries; a null argument fails at Split. It returns true whenever it finishes and
        /// overwrites every field on each call.
        /// </summary>
        internal bool UnPack(string strAmountInfo)
        {
            string[] Amounts = strAmountInfo.Split(Common.US);
            Amounts = Common.FillStringArray(Amounts);
            // Positions 0 to 9 hold the approved amount, amount due, tip, cashback, merchant fee,
            // tax, two balances, service fee and remaining amount; positions 10 to 13 hold the
            // approved tip, cashback, merchant fee and tax.
            _approveAmount = Amounts[0];
            _amountDue = Amounts[1];
            _tipAmount = Amounts[2];
            _cashBackAmount = Amounts[3];
            _merchantFee = Amounts[4];
            _taxAmount = Amounts[5];
            _balance1 = Amounts[6];
            _balance2 = Amounts[7];
            _serviceFee = Amounts[8];
            _transactionRemainingAmount = Amounts[9];
            _approvedTipAmount = Amounts[10];
            _approvedCashBackAmount = Amounts[11];
            _approvedMerchantFee = Amounts[12];
            _approvedTaxAmount = Amounts[13];
            return true;
        }

        /// <summary>
        /// Setters allow values to be replaced after UnPack; UnPack writes the fields directly.
        /// </summary>
        public string ApproveAmount
        {
            get { return _approveAmount; }
            set { _approveAmount = value; }
        }
        public string AmountDue
        {
            get { return _amountDue; }
            set { _amountDue = value; }
        }
        public string TipAmount
        {
            get { return _tipAmount; }
            set { _tipAmount = value; }
        }
        public string CashBackAmount
        {
            get { return _cashBackAmount; }
            set { _cashBackAmount = value; }
        }
        public string MerchantFee
        {
            get { return _merchantFee; }
            set { _merchantFee = value; }
        }
        public string TaxAmount
        {
            get { return _taxAmount; }
            set { _taxAmount = value; }
        }
        public string Balance1
        {
            get { return _balance1; }
            set { _balance1 = value; }
        }
        public string Balance2
        {
            get { return _balance2; }
            set { _balance2 = value; }
        }
        public string ServiceFee
        {
            get { return _serviceFee; }
            set { _serviceFee = value; }
        }
        public string TransactionRemainingAmount
        {
            get { return _transactionRemainingAmount; }
            set { _transactionRemainingAmount = value; }
        }
        public string ApprovedTipAmount
        {
            get { return _approvedTipAmount; }
            set { _approvedTipAmount = value; }
        }
        public string ApprovedCashBackAmount
        {
            get { return _approvedCashBackAmount; }
            set { _approvedCashBackAmount = value; }
        }
        public string ApprovedMerchantFee
        {
            get { return _approvedMerchantFee; }
            set { _approvedMerchantFee = value; }
        }
        public string ApprovedTaxAmount
        {
            get { return _approvedTaxAmount; }
            set { _approvedTaxAmount = value; }
        }
    }
}
