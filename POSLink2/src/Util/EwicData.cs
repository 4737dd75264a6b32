namespace POSLink2.Util
{
    /// <summary>
    /// Class EwicData.
    /// </summary>
    public class EwicData
    {
        /// <summary>
        /// The four values are kept as the strings given. The setters store them without trimming,
        /// parsing or checking, so any numeric or format rule for price and quantity must be
        /// applied by the caller.
        /// </summary>
        private string _upcPluInd;
        private string _upcPluData;
        private string _upcPrice;
        private string _upcQty;

        /// <summary>
        /// Gets or sets the upc plu ind.
        /// </summary>
        /// <value>The upc plu ind.</value>
        public string UpcPluInd
        {
            get
            {
                return this._upcPluInd;
            }
            set
            {
                this._upcPluInd = value;
            }
        }

        /// <summary>
        /// Gets or sets the upc plu data.
        /// </summary>
        /// <value>The upc plu data.</value>
        public string UpcPluData
        {
            get
            {
                return this._upcPluData;
            }
            set
            {
                this._upcPluData = value;
            }
        }

        /// <summary>
        /// Gets or sets the upc price.
        /// </summary>
        /// <value>The upc price.</value>
        public string UpcPrice
        {
            get
            {
                return this._upcPrice;
            }
            set
            {
                this._upcPrice = value;
            }
        }

        /// <summary>
        /// Gets or sets the upc qty.
        /// </summary>
        /// <value>The upc qty.</value>
        public string UpcQty
        {
            get
            {
                return this._upcQty;
            }
            set
            {
                this._upcQty = value;
            }
        }
    } // End of Class EwicData
}
