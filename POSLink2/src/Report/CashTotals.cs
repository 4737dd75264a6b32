namespace POSLink2.Report
{
    /// <summary>
    /// Cash sale and return totals. Counts and amounts are plain strings with no parsing or checks
    /// here, so any format set on them is kept as is.
    /// </summary>
    public class CashTotals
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
        /// Each count pairs with the amount of the same type.
        /// </summary>
        private string _returnCount;
        /// <summary>
        /// Return Transaction Count
        /// </summary>
        public string ReturnCount
        {
            get { return _returnCount; }
            set { _returnCount = value; }
        }

        private string _returnAmount;
        /// <summary>
        /// Return Transaction Amount. The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string ReturnAmount
        {
            get { return _returnAmount; }
            set { _returnAmount = value; }
        }
    }
}
