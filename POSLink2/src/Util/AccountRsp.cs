/*
 * Holds the account part of a response and fills itself from one string split on Common.US. UnPack
 * splits the string, passes the pieces through Common.FillStringArray and copies them into the
 * fields by position. The public properties then read or overwrite those values. With the default
 * constructor every field is null until UnPack runs.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// The GUID fixes the COM class identity, and AutoDual exposes the public properties as
    /// declared, so changing them changes the COM interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("B1996A65-483D-491F-81D7-FCAFCFB2F202")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AccountRsp
    {
        private string _account;
        private string _entryMode;
        private string _expireDate;
        private string _ebtType;
        private string _voucherNumber;
        private string _newAccountNo;
        private string _cardType;
        private string _cardHolder;
        private string _cvdApprovalCode;
        private string _cvdMessage;
        private string _cardPresentIndicator;
        private string _giftCardType;
        private string _debitAccountType;
        private string _hostAccount;
        private string _hostCardType;
        private string _track1Data;
        private string _track2Data;
        private string _track3Data;

        public AccountRsp() { }

        /// <summary>
        /// Reads positions 0 through 17, so FillStringArray must return at least 18 entries, or an
        /// index error follows; a null argument fails at Split. It returns true whenever it
        /// finishes, and each call overwrites every field.
        /// </summary>
        internal bool UnPack(string strAccountInfo)
        {
            string[] Accounts = strAccountInfo.Split(Common.US);
            Accounts = Common.FillStringArray(Accounts);
            // The position order is the response layout: account, entry mode and expiry date come
            // first.
            _account = Accounts[0];
            _entryMode = Accounts[1];
            _expireDate = Accounts[2];
            _ebtType = Accounts[3];
            _voucherNumber = Accounts[4];
            _newAccountNo = Accounts[5];
            _cardType = Accounts[6];
            _cardHolder = Accounts[7];
            _cvdApprovalCode = Accounts[8];
            _cvdMessage = Accounts[9];
            _cardPresentIndicator = Accounts[10];
            _giftCardType = Accounts[11];
            _debitAccountType = Accounts[12];
            _hostAccount = Accounts[13];
            _hostCardType = Accounts[14];
            // The three track values take the final positions 15 to 17.
            _track1Data = Accounts[15];
            _track2Data = Accounts[16];
            _track3Data = Accounts[17];
            return true;
        }

        /// <summary>
        /// Setters let a caller replace values after UnPack; UnPack itself writes the fields
        /// directly.
        /// </summary>
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }
        public string EntryMode
        {
            get { return _entryMode; }
            set { _entryMode = value; }
        }
        public string ExpireDate
        {
            get { return _expireDate; }
            set { _expireDate = value; }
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
        public string NewAccountNo
        {
            get { return _newAccountNo; }
            set { _newAccountNo = value; }
        }
        public string CardType
        {
            get { return _cardType; }
            set { _cardType = value; }
        }
        public string CardHolder
        {
            get { return _cardHolder; }
            set { _cardHolder = value; }
        }
        public string CvdApprovalCode
        {
            get { return _cvdApprovalCode; }
            set { _cvdApprovalCode = value; }
        }
        public string CvdMessage
        {
            get { return _cvdMessage; }
            set { _cvdMessage = value; }
        }
        public string CardPresentIndicator
        {
            get { return _cardPresentIndicator; }
            set { _cardPresentIndicator = value; }
        }
        public string GiftCardType
        {
            get { return _giftCardType; }
            set { _giftCardType = value; }
        }
        public string DebitAccountType
        {
            get { return _debitAccountType; }
            set { _debitAccountType = value; }
        }
        public string HostAccount
        {
            get { return _hostAccount; }
            set { _hostAccount = value; }
        }
        public string HostCardType
        {
            get { return _hostCardType; }
            set { _hostCardType = value; }
        }
        public string Track1Data
        {
            get { return _track1Data; }
            set { _track1Data = value; }
        }
        public string Track2Data
        {
            get { return _track2Data; }
            set { _track2Data = value; }
        }
        public string Track3Data
        {
            get { return _track3Data; }
            set { _track3Data = value; }
        }
    }
}
