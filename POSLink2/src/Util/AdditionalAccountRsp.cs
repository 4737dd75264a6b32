/*
 * Holds five extra account values from a response; UnPack fills them from a Common.US-separated
 * string in the order expiry date, cardholder name, service code, CVV code and ZIP code.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [Guid("F7759B5B-05C4-477C-8683-D9FB14C49F8E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AdditionalAccountRsp
    {
        private string _expiryDate;
        private string _cardHolderName;
        private string _serviceCode;
        private string _cvvCode;
        private string _zipCode;

        public AdditionalAccountRsp() { }

        /// <summary>
        /// Reads positions 0 to 4 after Common.FillStringArray, so that call must return at least
        /// five entries; it returns true whenever it finishes, and the fields stay null until it
        /// runs.
        /// </summary>
        internal bool UnPack(string strAdditionalAccountInfo)
        {
            string[] Accounts = strAdditionalAccountInfo.Split(Common.US);
            Accounts = Common.FillStringArray(Accounts);
            _expiryDate = Accounts[0];
            _cardHolderName = Accounts[1];
            _serviceCode = Accounts[2];
            _cvvCode = Accounts[3];
            _zipCode = Accounts[4];
            
            return true;
        }

        public string ExpiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }
        public string CardHolderName
        {
            get { return _cardHolderName; }
            set { _cardHolderName = value; }
        }
        public string ServiceCode
        {
            get { return _serviceCode; }
            set { _serviceCode = value; }
        }
        public string CvvCode
        {
            get { return _cvvCode; }
            set { _cvvCode = value; }
        }
        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }
    }
}
