/*
 * Parses a commercial-card response string, split on U+001F, into seven positional values. These
 * are PO number, customer code, tax-exempt value, tax-exempt ID, merchant tax ID, destination zip
 * code and product description. The properties then expose or overwrite each value.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6C7AEECB-E8B5-4630-BF09-09EFAF6D21FB")]
    public class CommercialRsp
    {
        string _poNumber;
        string _customerCode;
        string _taxExempt;
        string _taxExemptID;
        string _merchantTaxID;
        string _destinationZipCode;
        string _productDescription;

        /// <summary>
        /// Fields stay null until UnPack runs.
        /// </summary>
        public CommercialRsp()
        {

        }
        /// <summary>
        /// strCommercialInfo must be non-null, and indexes 0 through 6 rely on
        /// Common.FillStringArray returning at least seven entries. Values beyond the seventh are
        /// ignored, and the method returns true whenever it completes.
        /// </summary>
        internal bool UnPack(string strCommercialInfo)
        {
            string[] strArray = Common.FillStringArray(strCommercialInfo.Split('\u001F'));
            _poNumber = strArray[0];
            _customerCode = strArray[1];
            _taxExempt = strArray[2];
            _taxExemptID = strArray[3];
            _merchantTaxID = strArray[4];
            _destinationZipCode = strArray[5];
            _productDescription = strArray[6];
            return true;
        }

        public string PoNumber
        {
            get { return _poNumber; }
            set { _poNumber = value; }
        }

        public string CustomerCode
        {
            get { return _customerCode; }
            set { _customerCode = value; }
        }

        public string TaxExempt
        {
            get { return _taxExempt; }
            set { _taxExempt = value; }
        }

        public string TaxExemptID
        {
            get { return _taxExemptID; }
            set { _taxExemptID = value; }
        }

        public string MerchantTaxID
        {
            get { return _merchantTaxID; }
            set { _merchantTaxID = value; }
        }

        public string DestinationZipCode
        {
            get { return _destinationZipCode; }
            set { _destinationZipCode = value; }
        }

        public string ProductDescription
        {
            get { return _productDescription; }
            set { _productDescription = value; }
        }
    }
}
