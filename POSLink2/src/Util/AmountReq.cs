/*
 * Holds the amounts of a request as strings and turns them into one string for sending;
 * MakeAmountRequestInfo joins the seven values in a fixed order with Common.US between them and
 * passes the result through Common.RemoveUslessSeparator.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// Exposed to COM under a fixed GUID, with the class interface generated from the public
    /// properties.
    /// </summary>
    [ComVisible(true)]
    [Guid("C6C8BCDE-C4F7-40DA-8CE8-FC7ADF430F47")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AmountReq
    {
        private string _transactionAmount;
        private string _tipAmount;
        private string _cashBackAmount;
        private string _merchantFee;
        private string _taxAmount;
        private string _fuelAmount;
        private string _serviceFee;

        /// <summary>
        /// Empty defaults mean an unset amount adds nothing between its separators.
        /// </summary>
        public AmountReq()
        {
            _transactionAmount = "";
            _tipAmount = "";
            _cashBackAmount = "";
            _merchantFee = "";
            _taxAmount = "";
            _fuelAmount = "";
            _serviceFee = "";
        }
        /// <summary>
        /// The order fixes each slot: transaction, tip, cashback, merchant fee, tax, fuel, service
        /// fee. Example: with only TransactionAmount set, the joined string is that value followed
        /// by six separators before cleanup.
        /// </summary>
        internal string MakeAmountRequestInfo()
        {
            string sAmountRequest = _transactionAmount + Common.US +
                _tipAmount + Common.US +
                _cashBackAmount + Common.US +
                _merchantFee + Common.US +
                _taxAmount + Common.US +
                _fuelAmount + Common.US +
                _serviceFee;
  
            // The pattern is the single Common.US character.
            string regex = "";
            regex += Common.US;
            return Common.RemoveUslessSeparator(sAmountRequest, regex);
        }


        public string TransactionAmount
        {
            get { return _transactionAmount; }
            set { _transactionAmount = value; }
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
        public string FuelAmount
        {
            get { return _fuelAmount; }
            set { _fuelAmount = value; }
        }
        public string ServiceFee
        {
            get { return _serviceFee; }
            set { _serviceFee = value; }
        }
    }
}
