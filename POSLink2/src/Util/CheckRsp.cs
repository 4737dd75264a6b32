/*
 * Parses a check response string into ten values split on U+001F. It assigns them by position in
 * the same order in which CheckReq writes its fields. The setters let callers overwrite any parsed
 * value afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("27DD4D98-513F-4512-9502-B74BF38A1655")]
    public class CheckRsp
    {
        string _saleType;
        string _routingNumber;
        string _accountNumber;
        string _checkNumber;
        string _checkType;
        string _idType;
        string _idValue;
        string _birth;
        string _phoneNumber;
        string _zipCode;

        /// <summary>
        /// Fields stay null until UnPack fills them.
        /// </summary>
        public CheckRsp()
        {

        }
        /// <summary>
        /// strAmountInfo must be non-null, since Split is called on it directly, and indexes 0
        /// through 9 rely on Common.FillStringArray returning at least ten entries. No value is
        /// validated, and the method returns true whenever it finishes. For example, "SALE",
        /// U+001F, "021" puts "SALE" in SaleType and "021" in RoutingNumber; the rest come from
        /// whatever FillStringArray supplies.
        /// </summary>
        internal bool UnPack(string strAmountInfo)
        {
            string[] strArray = Common.FillStringArray(strAmountInfo.Split('\u001F'));
            _saleType = strArray[0];
            _routingNumber = strArray[1];
            _accountNumber = strArray[2];
            _checkNumber = strArray[3];
            _checkType = strArray[4];
            _idType = strArray[5];
            _idValue = strArray[6];
            _birth = strArray[7];
            _phoneNumber = strArray[8];
            _zipCode = strArray[9];
            return true;
        }

        public string SaleType
        {
            get { return _saleType; }
            set { _saleType = value; }
        }

        public string RoutingNumber
        {
            get { return _routingNumber; }
            set { _routingNumber = value; }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set { _accountNumber = value; }
        }

        public string CheckNumber
        {
            get { return _checkNumber; }
            set { _checkNumber = value; }
        }

        public string CheckType
        {
            get { return _checkType; }
            set { _checkType = value; }
        }

        public string IdType
        {
            get { return _idType; }
            set { _idType = value; }
        }

        public string IdValue
        {
            get { return _idValue; }
            set { _idValue = value; }
        }

        public string Birth
        {
            get { return _birth; }
            set { _birth = value; }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }
    }
}
