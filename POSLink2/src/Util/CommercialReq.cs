using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E98A0615-3192-4C84-BF80-C7EFCA050CEF")]
    public class CommercialReq
    {
        string _poNumber;
        string _customerCode;
        string _taxExempt;
        string _taxExemptId;
        string _merchantTaxId;
        string _destinationZipCode;
        string _productDescription;
        string _shipFromZipCode;
        string _destinationCountryCode;
        TaxDetail[] _taxDetails;
        string _summaryCommodityCode;
        string _discountAmount;
        string _freightAmount;
        string _dutyAmount;
        string _orderDate;
        LineItemDetail[] _lineItemDetails;
        string _shippingCompany;
        string _shippingTrackingNumber;
        string _additionalFees;

        /// <summary>
        /// Sets most strings to "" and both arrays to null; _shippingCompany,
        /// _shippingTrackingNumber and _additionalFees are left null, which string concatenation in
        /// MakeCommercialCardInfo treats the same as "".
        /// </summary>
        public CommercialReq()
        {
            _poNumber = "";
            _customerCode = "";
            _taxExempt = "";
            _taxExemptId = "";
            _merchantTaxId = "";
            _destinationZipCode = "";
            _productDescription = "";
            _shipFromZipCode = "";
            _destinationCountryCode = "";
            _taxDetails = null;
            _summaryCommodityCode = "";
            _discountAmount = "";
            _freightAmount = "";
            _dutyAmount = "";
            _orderDate = "";
            _lineItemDetails = null;
        }

        internal string MakeCommercialCardInfo()
        {
            // Position matters, not name: the receiver reads fields by slot, so reordering or
            // inserting a term shifts every later field. Example: with only PoNumber = "A1" set,
            // this is "A1" followed by eighteen 0x1F separators before the cleanup call.
            string strCommercialInfo =
                PoNumber + "\u001F" +
                CustomerCode + "\u001F" +
                TaxExempt + "\u001F" +
                TaxExemptId + "\u001F" +
                MerchantTaxId + "\u001F" +
                DestinationZipCode + "\u001F" +
                ProductDescription + "\u001F" +
                ShipFromZipCode + "\u001F" +
                DestinationCountryCode + "\u001F" +
                MakeTaxDetailInfo() + "\u001F" +
                SummaryCommodityCode + "\u001F" +
                DiscountAmount + "\u001F" +
                FreightAmount + "\u001F" +
                DutyAmount + "\u001F" +
                OrderDate + "\u001F" +
                MakeLineItemDetailInfo() + "\u001F" +
                ShippingCompany + "\u001F" +
                ShippingTrackingNumber + "\u001F" +
                AdditionalFees;

            // The separator is handed to the cleanup helper together with the joined string so it
            // acts on the same delimiter used above.
            string strRedundantSep = "";
            strRedundantSep += "\u001F";
            return Common.RemoveUslessSeparator(strCommercialInfo, strRedundantSep);
        }
        internal string MakeTaxDetailInfo()
        {
            string strTaxDetailInfo = "";
            // A null or empty array yields "" straight away, skipping the cleanup call, so the tax
            // slot in the outer string is simply empty.
            if (TaxDetails == null || TaxDetails.Length == 0)
                return strTaxDetailInfo;
            for (int i = 0; i < TaxDetails.Length; i++)
            {
                // Null entries are skipped, so they leave no slot of their own; the remaining
                // entries close up.
                if (TaxDetails[i]  != null)
                {
                    // No delimiter is inserted between entries here; any separation comes from
                    // what each TaxDetail returns.
                    strTaxDetailInfo += TaxDetails[i].MakeTaxDetailInfo();
                }
            }
            string strRedundantSep = "";
            strRedundantSep += "|";
            // Uses "|" because that is the delimiter this level works with, distinct from the
            // outer 0x1F.
            strTaxDetailInfo = Common.RemoveUslessSeparator(strTaxDetailInfo, strRedundantSep);
            return strTaxDetailInfo;
        }
        internal string MakeLineItemDetailInfo()
        {
            string strLineItemDetailInfo = "";
            // Same empty rule as the tax list: null or zero length returns "" with no cleanup.
            if (LineItemDetails == null || LineItemDetails.Length == 0)
                return strLineItemDetailInfo;
            for (int i = 0; i < LineItemDetails.Length; i++)
            {
                if (LineItemDetails[i] != null)
                {
                    // Entries are appended back to back; separation depends on each
                    // LineItemDetail's own output.
                    strLineItemDetailInfo += LineItemDetails[i].MakeLineItemDetailInfo();
                }
            }
            string strRedundantSep = "";
            strRedundantSep += "\u001D";
            // Line items use the 0x1D group separator, keeping them distinguishable from both the
            // outer 0x1F fields and the "|" used for tax details.
            strLineItemDetailInfo = Common.RemoveUslessSeparator(strLineItemDetailInfo, strRedundantSep);
            return strLineItemDetailInfo;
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

        public string TaxExemptId
        {
            get { return _taxExemptId; }
            set { _taxExemptId = value; }
        }

        public string MerchantTaxId
        {
            get { return _merchantTaxId; }
            set { _merchantTaxId = value; }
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

        public string ShipFromZipCode
        {
            get { return _shipFromZipCode; }
            set { _shipFromZipCode = value; }
        }

        public string DestinationCountryCode
        {
            get { return _destinationCountryCode; }
            set { _destinationCountryCode = value; }
        }

        /// <summary>
        /// Stores the caller's array reference, so later edits to that array change what
        /// MakeTaxDetailInfo serializes.
        /// </summary>
        public TaxDetail[] TaxDetails
        {
            get { return _taxDetails; }
            set { _taxDetails = value; }
        }

        public string SummaryCommodityCode
        {
            get { return _summaryCommodityCode; }
            set { _summaryCommodityCode = value; }
        }

        public string DiscountAmount
        {
            get { return _discountAmount; }
            set { _discountAmount = value; }
        }

        public string FreightAmount
        {
            get { return _freightAmount; }
            set { _freightAmount = value; }
        }

        public string DutyAmount
        {
            get { return _dutyAmount; }
            set { _dutyAmount = value; }
        }

        public string OrderDate
        {
            get { return _orderDate; }
            set { _orderDate = value; }
        }

        /// <summary>
        /// Also keeps the caller's array reference; a null entry inside it is tolerated and skipped
        /// when serializing.
        /// </summary>
        public LineItemDetail[] LineItemDetails
        {
            get { return _lineItemDetails; }
            set { _lineItemDetails = value; }
        }

        public string ShippingCompany
        {
            get { return _shippingCompany; }
            set { _shippingCompany = value; }
        }

        public string ShippingTrackingNumber
        {
            get { return _shippingTrackingNumber; }
            set { _shippingTrackingNumber = value; }
        }

        public string AdditionalFees
        {
            get { return _additionalFees; }
            set { _additionalFees = value; }
        }
    }
}
