/*
 * Holds the account fields of a request and turns them into one string for sending. Every field
 * starts as an empty string and is set through the public properties. MakeAccountRequestInfo joins
 * the fields in a fixed order with Common.US between neighbours and passes the result through
 * Common.RemoveUslessSeparator. The duplicate-override slot comes from
 * TransactionBehavior.ForceDuplicate when that is set, and from DupOverrideFlag otherwise.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// Exposed to COM under a fixed GUID; with AutoDual the class interface is generated from the
    /// public members, so adding, removing or reordering them changes what COM clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("548873E5-D72B-4A5A-B38A-5C54790532E5")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class AccountReq
    {
        private string _dupOverrideFlag;
        private string _account;
        private string _cardExpireDate;
        private string _cvvCode;
        private string _ebtType;
        private string _voucherNumber;
        private string _firstName;
        private string _lastName;
        private string _countryCode;
        private string _stateCode;
        private string _cityName;
        private string _emailAddress;
        private string _giftCardType;
        private string _cvvBypassReason;
        private string _giftTenderType;

        /// <summary>
        /// Empty defaults mean an unset property adds nothing between its separators.
        /// </summary>
        public AccountReq()
        {
            _account = "";
            _cardExpireDate = "";
            _cvvCode = "";
            _ebtType = "";
            _voucherNumber = "";
            _dupOverrideFlag = "";
            _firstName = "";
            _lastName = "";
            _countryCode = "";
            _stateCode = "";
            _cityName = "";
            _emailAddress = "";
            _giftCardType = "";
            _cvvBypassReason = "";
            _giftTenderType = "";
        }

        /// <summary>
        /// Fields are joined by position, so this order fixes the meaning of each slot: 15 values
        /// and 14 separators before cleanup. Example: with only Account and CvvCode set, the string
        /// starts with the account, two separators and the code, then separators for the empty
        /// slots.
        /// </summary>
        internal string MakeAccountRequestInfo()
        {
            string sAccountRequest = "";
            sAccountRequest += _account;
            sAccountRequest += Common.US;
            sAccountRequest += _cardExpireDate;
            sAccountRequest += Common.US;
            sAccountRequest += _cvvCode;
            sAccountRequest += Common.US;
            sAccountRequest += _ebtType;
            sAccountRequest += Common.US;
            sAccountRequest += _voucherNumber;
            sAccountRequest += Common.US;
            // A non-empty ForceDuplicate takes precedence over DupOverrideFlag; a null
            // TransactionBehavior or an empty value falls back to the flag.
            if (TransactionBehavior != null && !string.IsNullOrEmpty(TransactionBehavior.ForceDuplicate))
            {
                sAccountRequest += TransactionBehavior.ForceDuplicate;
            }
            else
            {
                sAccountRequest += _dupOverrideFlag;
            }
            sAccountRequest += Common.US;
            sAccountRequest += _firstName;
            sAccountRequest += Common.US;
            sAccountRequest += _lastName;
            sAccountRequest += Common.US;
            sAccountRequest += _countryCode;
            sAccountRequest += Common.US;
            sAccountRequest += _stateCode;
            sAccountRequest += Common.US;
            sAccountRequest += _cityName;
            sAccountRequest += Common.US;
            sAccountRequest += _emailAddress;
            sAccountRequest += Common.US;
            sAccountRequest += _giftCardType;
            sAccountRequest += Common.US;
            sAccountRequest += _cvvBypassReason;
            sAccountRequest += Common.US;
            sAccountRequest += _giftTenderType;

            // The pattern is the single separator character Common.US, built as a string for
            // RemoveUslessSeparator.
            string regex = "";
            regex += Common.US;
            sAccountRequest = Common.RemoveUslessSeparator(sAccountRequest, regex);
            return sAccountRequest;
        }

        /// <summary>
        /// Hidden from COM clients and from code outside the assembly; while it is null, the sixth
        /// slot uses DupOverrideFlag.
        /// </summary>
        internal TransactionBehavior TransactionBehavior
        {
            get;set;
        }
        /// <summary>
        /// Still written into the sixth slot, but only when TransactionBehavior supplies no
        /// ForceDuplicate.
        /// </summary>
        [Obsolete]
        public string DupOverrideFlag
        {
            get { return _dupOverrideFlag; }
            set { _dupOverrideFlag = value; }
        }

        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }
        public string CardExpireDate
        {
            get { return _cardExpireDate; }
            set { _cardExpireDate = value; }
        }
        public string CvvCode
        {
            get { return _cvvCode; }
            set { _cvvCode = value; }
        }
        public string EbtType
        {
            get { return _ebtType; }
            set { _ebtType = value; }
        }
        public string VoucherNumber
        {
            get { return _voucherNumber; }
            set { _voucherNumber = value; }
        }
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }
        public string CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }
        public string StateCode
        {
            get { return _stateCode; }
            set { _stateCode = value; }
        }
        public string CityName
        {
            get { return _cityName; }
            set { _cityName = value; }
        }
        public string EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; }
        }
        public string GiftCardType
        {
            get { return _giftCardType; }
            set { _giftCardType = value; }
        }
        public string CvvBypassReason
        {
            get { return _cvvBypassReason; }
            set { _cvvBypassReason = value; }
        }
        /// <summary>
        /// Fills the last slot, which has no separator after it.
        /// </summary>
        public string GiftTenderType
        {
            get { return _giftTenderType; }
            set { _giftTenderType = value; }
        }
    }
}
