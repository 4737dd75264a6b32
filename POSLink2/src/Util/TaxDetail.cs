/*
 * Holds tax figures and identifiers and renders them as one comma-separated positional record that
 * ends in "|". MakeTaxDetailInfo writes TaxType, TaxAmount, TaxRate, MerchantTaxId, CustomerTaxId
 * and ValueAddedTaxInvoiceNumber in that order. It then runs the text through
 * Common.RemoveUslessSeparator with a comma as the separator and appends the bar. No keys are
 * written, so the fields are told apart only by their position.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 税务数据类
    /// </summary>
    [ComVisible(true)]
    [Guid("B1158E5F-BD82-416F-AD34-547BE698F2AF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TaxDetail
    {
        /// <summary>
        /// 税类型
        /// </summary>
        private string _taxType;

        /// <summary>
        /// 税额
        /// </summary>
        private string _taxAmount;

        /// <summary>
        /// 税率
        /// </summary>
        private string _taxRate;

        /// <summary>
        /// 商户税号
        /// </summary>
        private string _merchantTaxId;

        /// <summary>
        /// 客户税号
        /// </summary>
        private string _customerTaxId;

        /// <summary>
        /// 增值税发票号
        /// </summary>
        private string _valueAddedTaxInvoiceNumber;

        /// <summary>
        /// 备用税号
        /// </summary>
        private string _alternateTaxId;

        /// <summary>
        /// The fields read by MakeTaxDetailInfo start as empty strings, so a fresh instance renders
        /// as five commas before separator cleanup.
        /// </summary>
        public TaxDetail()
        {
            _taxType = "";

            _taxAmount = "";

            _taxRate = "";

            _merchantTaxId = "";

            _customerTaxId = "";

            _valueAddedTaxInvoiceNumber = "";
        }

        /// <summary>
        /// 完成税务数据
        /// </summary>
        /// <returns>税务数据</returns>
        internal string MakeTaxDetailInfo()
        {
            // Positions are fixed: an empty value still keeps the comma that follows it, so every
            // later value stays at the same index until the helper runs.
            var strTaxDetailInfo = "";

            strTaxDetailInfo += TaxType;
            strTaxDetailInfo += ",";
            strTaxDetailInfo += TaxAmount;
            strTaxDetailInfo += ",";
            strTaxDetailInfo += TaxRate;
            strTaxDetailInfo += ",";
            strTaxDetailInfo += MerchantTaxId;
            strTaxDetailInfo += ",";
            strTaxDetailInfo += CustomerTaxId;
            strTaxDetailInfo += ",";
            strTaxDetailInfo += ValueAddedTaxInvoiceNumber;

            // The separator passed to the helper is built in a variable and holds a single comma.
            var strTimes = "";

            strTimes += ",";

            // Cleanup runs on the whole six-value record at once, after every position has been
            // written.
            strTaxDetailInfo = Common.RemoveUslessSeparator(strTaxDetailInfo, strTimes);

            // The bar is added after cleanup, so RemoveUslessSeparator never sees it. Every result
            // ends with "|", even when all six values are empty.
            strTaxDetailInfo += "|";

            return strTaxDetailInfo;
        }

        /// <summary>
        /// 税类型
        /// </summary>
        public string TaxType
        {
            get { return _taxType; }
            set { _taxType = value; }
        }

        /// <summary>
        /// 税额
        /// </summary>
        public string TaxAmount
        {
            get { return _taxAmount; }
            set { _taxAmount = value; }
        }

        /// <summary>
        /// 税率
        /// </summary>
        public string TaxRate
        {
            get { return _taxRate; }
            set { _taxRate = value; }
        }

        /// <summary>
        /// 商户税号
        /// </summary>
        public string MerchantTaxId
        {
            get { return _merchantTaxId; }
            set { _merchantTaxId = value; }
        }

        /// <summary>
        /// 客户税号
        /// </summary>
        public string CustomerTaxId
        {
            get { return _customerTaxId; }
            set { _customerTaxId = value; }
        }

        /// <summary>
        /// 增值税发票号
        /// </summary>
        public string ValueAddedTaxInvoiceNumber
        {
            get { return _valueAddedTaxInvoiceNumber; }
            set { _valueAddedTaxInvoiceNumber = value; }
        }

        /// <summary>
        /// 备用税号
        /// </summary>
        public string AlternateTaxId
        {
            get { return _alternateTaxId; }
            set { _alternateTaxId = value; }
        }
    }
}
