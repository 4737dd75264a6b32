/*
 * Holds terminal settings and renders them as one positional record of eight values joined by the
 * 0x1F unit separator. MakeTerminalConfiguration writes the fields in a fixed order, from the
 * kernel configuration selection through the CVM limit. It then hands the text to
 * Common.RemoveUslessSeparator with 0x1F as the separator. The properties are plain getters and
 * setters, so values reach the output exactly as the caller set them, with no formatting or range
 * checks.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// 终端配置类
    /// </summary>
    [ComVisible(true)]
    [Guid("1CEE7AC2-AED5-4DF9-B854-19A476BDEE51")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TerminalConfiguration
    {
        /// <summary>
        /// EmvKernelConfigurationSelection
        /// </summary>
        private string _emvKernelConfigurationSelection;

        /// <summary>
        /// 交易日期
        /// </summary>
        private string _transactionDate;

        /// <summary>
        /// 交易时间
        /// </summary>
        private string _transactionTime;

        /// <summary>
        /// 交易货币代码
        /// </summary>
        private string _currencyCode;

        /// <summary>
        /// 货币代码指数值
        /// </summary>
        private string _currencyExponent;

        /// <summary>
        /// 商户类型代码
        /// </summary>
        private string _merchantCategoryCode;

        /// <summary>
        /// 交易流水号
        /// </summary>
        private string _transactionSequenceNumber;

        /// <summary>
        /// 交易CVM限制金额
        /// </summary>
        private string _transactionCvmLimit;

        /// <summary>
        /// Every field except the CVM limit starts as an empty string. The CVM limit starts null,
        /// which concatenation treats as empty, so a fresh instance renders as seven separators
        /// before cleanup.
        /// </summary>
        public TerminalConfiguration()
        {
            _emvKernelConfigurationSelection = "";

            _transactionDate = "";

            _transactionTime = "";

            _currencyCode = "";

            _currencyExponent = "";

            _merchantCategoryCode = "";

            _transactionSequenceNumber = "";
        }

        /// <summary>
        /// 完成终端配置
        /// </summary>
        /// <returns>终端配置</returns>
        internal string MakeTerminalConfiguration()
        {
            //EMV内核配置选择模式
            var strTerminalConfiguration = "";

            // Positions are fixed: an empty value still contributes its trailing separator, so
            // every later value keeps the same index in the record.
            strTerminalConfiguration += _emvKernelConfigurationSelection;
            strTerminalConfiguration += "\x1f";

            //交易日期
            strTerminalConfiguration += _transactionDate;
            strTerminalConfiguration += "\x1f";

            //交易时间
            strTerminalConfiguration += _transactionTime;
            strTerminalConfiguration += "\x1f";

            //交易货币代码
            strTerminalConfiguration += _currencyCode;
            strTerminalConfiguration += "\x1f";

            //货币代码指数值
            strTerminalConfiguration += _currencyExponent;
            strTerminalConfiguration += "\x1f";

            //商户类型代码
            strTerminalConfiguration += _merchantCategoryCode;
            strTerminalConfiguration += "\x1f";

            //交易流水号
            strTerminalConfiguration += _transactionSequenceNumber;
            // This is the seventh separator. The CVM limit that follows is the eighth and last
            // value, so no separator is written after it.
            strTerminalConfiguration += "\x1f";

            //交易CVM限制金额
            strTerminalConfiguration += _transactionCvmLimit;


            // Holds exactly one 0x1F character, the same separator used between the values above.
            var strTimes = "";

            strTimes += "\x1f";

            // Example: with only CurrencyCode set to "C", the text before cleanup is three
            // separators, then "C", then four separators. Which of these the helper removes is
            // decided inside Common.
            strTerminalConfiguration = Common.RemoveUslessSeparator(strTerminalConfiguration, strTimes);

            // The returned text is whatever the helper produced; no further trimming or padding is
            // applied here.
            return strTerminalConfiguration;
        }

        /// <summary>
        /// EMV内核配置选择模式
        /// </summary>
        public string EmvKernelConfigurationSelection
        {
            get { return _emvKernelConfigurationSelection; }
            set { _emvKernelConfigurationSelection = value; }
        }

        /// <summary>
        /// 交易日期
        /// </summary>
        public string TransactionDate
        {
            get { return _transactionDate; }
            set { _transactionDate = value; }
        }

        /// <summary>
        /// 交易时间
        /// </summary>
        public string TransactionTime
        {
            get { return _transactionTime; }
            set { _transactionTime = value; }
        }

        /// <summary>
        ///  交易货币代码
        /// </summary>
        public string CurrencyCode
        {
            get { return _currencyCode; }
            set { _currencyCode = value; }
        }

        /// <summary>
        /// 货币代码指数值
        /// </summary>
        public string CurrencyExponent
        {
            get { return _currencyExponent; }
            set { _currencyExponent = value; }
        }

        /// <summary>
        ///  商户类型代码
        /// </summary>
        public string MerchantCategoryCode
        {
            get { return _merchantCategoryCode; }
            set { _merchantCategoryCode = value; }
        }

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string TransactionSequenceNumber
        {
            get { return _transactionSequenceNumber; }
            set { _transactionSequenceNumber = value; }
        }

        /// <summary>
        /// 交易CVM限制金额
        /// </summary>
        public string TransactionCvmLimit
        {
            get { return _transactionCvmLimit; }
            set { _transactionCvmLimit = value; }
        }
    }
}
