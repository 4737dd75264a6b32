namespace POSLink2.Report
{
    /// <summary>
    /// Debit totals in count/amount pairs for sale, return, auth and postauth, with no forced pair
    /// unlike credit. Values are strings with no parsing or checks, and stay null until set.
    /// </summary>
    public class DebitTotals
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
        /// Counts are strings too, so "0", "00" and empty all stay distinct.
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

        /// <summary>
        /// Return totals are kept apart. Nothing here nets them against sales.
        /// </summary>
        private string _returnAmount;
        /// <summary>
        /// Return Transaction Amount. The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string ReturnAmount
        {
            get { return _returnAmount; }
            set { _returnAmount = value; }
        }

        private string _authCount;
        /// <summary>
        /// Auth Transaction Count
        /// </summary>
        public string AuthCount
        {
            get { return _authCount; }
            set { _authCount = value; }
        }

        /// <summary>
        /// Auth and postauth amounts are separate fields, and this class never combines them.
        /// </summary>
        private string _authAmount;
        /// <summary>
        /// Auth Transaction Amount. The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string AuthAmount
        {
            get { return _authAmount; }
            set { _authAmount = value; }
        }

        private string _postauthCount;
        /// <summary>
        /// Postauth Transaction Count
        /// </summary>
        public string PostauthCount
        {
            get { return _postauthCount; }
            set { _postauthCount = value; }
        }

        private string _postauthAmount;
        /// <summary>
        /// Postauth Transaction Amount.The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string PostauthAmount
        {
            get { return _postauthAmount; }
            set { _postauthAmount = value; }
        }
    }
}
