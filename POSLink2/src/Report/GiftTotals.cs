namespace POSLink2.Report
{
    /// <summary>
    /// Gift totals in count/amount pairs for sale, auth, postauth, activate, issue, add, return,
    /// forced, cashout, deactivate and adjust. Every value is a string with no parsing or checks,
    /// and stays null until set.
    /// </summary>
    public class GiftTotals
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

        private string _authCount;
        /// <summary>
        /// Auth Transaction Count
        /// </summary>
        public string AuthCount
        {
            get { return _authCount; }
            set { _authCount = value; }
        }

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

        /// <summary>
        /// Count and amount are not cross-checked, so a zero count with a non-empty amount is kept.
        /// </summary>
        private string _activateCount;
        /// <summary>
        /// Activate Transaction Count
        /// </summary>
        public string ActivateCount
        {
            get { return _activateCount; }
            set { _activateCount = value; }
        }

        /// <summary>
        /// Activate, issue, add, cashout and deactivate amounts are described as primary amount
        /// only. Sale, return, forced and adjust include tax and tip where applicable, so summing
        /// across the two kinds mixes different bases.
        /// </summary>
        private string _activateAmount;
        /// <summary>
        /// Activate Transaction Amount. The primary amount
        /// </summary>
        public string ActivateAmount
        {
            get { return _activateAmount; }
            set { _activateAmount = value; }
        }

        private string _issueCount;
        /// <summary>
        /// Issue Transaction Count
        /// </summary>
        public string IssueCount
        {
            get { return _issueCount; }
            set { _issueCount = value; }
        }

        /// <summary>
        /// Issue and add are separate pairs, and nothing here folds one into the other.
        /// </summary>
        private string _issueAmount;
        /// <summary>
        /// Issue Transaction Amount. The primary amount
        /// </summary>
        public string IssueAmount
        {
            get { return _issueAmount; }
            set { _issueAmount = value; }
        }

        private string _addCount;
        /// <summary>
        /// Add Transaction Count
        /// </summary>
        public string AddCount
        {
            get { return _addCount; }
            set { _addCount = value; }
        }

        private string _addAmount;
        /// <summary>
        /// Add Transaction Amount. The primary amount
        /// </summary>
        public string AddAmount
        {
            get { return _addAmount; }
            set { _addAmount = value; }
        }

        /// <summary>
        /// Return totals are kept apart from sales, and the class never nets them.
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

        /// <summary>
        /// Forced pair, stored like the rest, with no relation to sale totals enforced here.
        /// </summary>
        private string _forcedCount;
        /// <summary>
        /// Forced Transaction Count
        /// </summary>
        public string ForcedCount
        {
            get { return _forcedCount; }
            set { _forcedCount = value; }
        }

        private string _forcedAmount;
        /// <summary>
        /// Forced Transaction Amount. The primary amount including the tax amount and the tip amount if applicable.
        /// </summary>
        public string ForcedAmount
        {
            get { return _forcedAmount; }
            set { _forcedAmount = value; }
        }

        /// <summary>
        /// Cashout and deactivate pairs are recorded independently. A deactivate count does not
        /// change any other field here.
        /// </summary>
        private string _cashoutCount;
        /// <summary>
        /// CashOut Transaction Count
        /// </summary>
        public string CashoutCount
        {
            get { return _cashoutCount; }
            set { _cashoutCount = value; }
        }

        private string _cashoutAmount;
        /// <summary>
        /// Cashout Transaction Amount. The primary amount
        /// </summary>
        public string CashoutAmount
        {
            get { return _cashoutAmount; }
            set { _cashoutAmount = value; }
        }

        private string _deactivateCount;
        /// <summary>
        /// Deactivate Transaction Count
        /// </summary>
        public string DeactivateCount
        {
            get { return _deactivateCount; }
            set { _deactivateCount = value; }
        }

        private string _deactivateAmount;
        /// <summary>
        /// Deactivate Transaction Amount. The primary amount
        /// </summary>
        public string DeactivateAmount
        {
            get { return _deactivateAmount; }
            set { _deactivateAmount = value; }
        }

        /// <summary>
        /// Adjust count and amount form the last pair. The setters only store the string given, so
        /// null and empty are both accepted.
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
