/*
 * Holds check payment details and turns them into one positional string. MakeCheckRequestInfo
 * reads the ten values through their properties and joins them in a fixed order with U+001F. It
 * then passes the text and that separator to Common.RemoveUslessSeparator. Each property simply
 * reads or writes its field.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("728296AC-DBF3-405F-8CC4-90F302DD220B")]
    public class CheckReq
    {
        string _saleType;
        string _routingNumber;
        string _account;
        string _number;
        string _type;
        string _idType;
        string _idValue;
        string _birth;
        string _phoneNumber;
        string _zipCode;

        /// <summary>
        /// All ten start as empty strings, so a new instance produces nine separators with nothing
        /// between them before cleanup.
        /// </summary>
        public CheckReq()
        {
            _saleType = "";
            _routingNumber = "";
            _account = "";
            _number = "";
            _type = "";
            _idType = "";
            _idValue = "";
            _birth = "";
            _phoneNumber = "";
            _zipCode = "";
        }

        /// <summary>
        /// This builder is public, unlike the internal builders in the neighbouring classes, so
        /// callers outside the assembly can call it directly.
        /// </summary>
        public string MakeCheckRequestInfo()
        {
            // The order is SaleType, RoutingNumber, Account, Number, Type, IdType, IdValue, Birth,
            // PhoneNumber, ZipCode. It matches the order in which CheckRsp.UnPack assigns its
            // fields.
            string strAmountInfo =
                SaleType + "\u001F" +
                RoutingNumber + "\u001F" +
                Account + "\u001F" +
                Number + "\u001F" +
                Type + "\u001F" +
                IdType + "\u001F" +
                IdValue + "\u001F" +
                Birth + "\u001F" +
                PhoneNumber + "\u001F" +
                ZipCode;

            string strRedundantSep = "";
            strRedundantSep += "\u001F";
            return Common.RemoveUslessSeparator(strAmountInfo, strRedundantSep);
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

        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        public string Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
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
