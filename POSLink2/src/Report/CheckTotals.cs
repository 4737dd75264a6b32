namespace POSLink2.Report
{
    /// <summary>
    /// Check sale and adjust totals, held as strings. Nothing here parses, sums or validates them.
    /// </summary>
    public class CheckTotals
    {
        private string _saleCount;
        /// <summary>
        /// Sale Transaction Count
        /// </summary>
        public string SaleCount
        {
            get { return _saleCount; }
            set { _saleCount = value; }
        }

        private string _saleAmount;
        /// <summary>
        /// Sale Transaction Amount. The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string SaleAmount
        {
            get { return _saleAmount; }
            set { _saleAmount = value; }
        }

        /// <summary>
        /// Adjust count and amount form a pair like sale. Being strings, they keep every character
        /// exactly as set, including leading zeros.
        /// </summary>
        private string _adjustCount;
        /// <summary>
        /// Adjust Transaction Count
        /// </summary>
        public string AdjustCount
        {
            get { return _adjustCount; }
            set { _adjustCount = value; }
        }

        private string _adjustAmount;
        /// <summary>
        /// Adjust Transaction Amount. The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string AdjustAmount
        {
            get { return _adjustAmount; }
            set { _adjustAmount = value; }
        }
    }
}
