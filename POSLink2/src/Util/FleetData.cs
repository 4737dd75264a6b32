namespace POSLink2.Util
{
    /// <summary>
    /// Class FleetData.
    /// </summary>
    public class FleetData
    {
        /// <summary>
        /// Amounts, prices and quantities are held as strings exactly as assigned. The setters do
        /// no parsing or range checks. Nothing here ties ProductAmount to UnitPrice times Quantity,
        /// so a caller that needs them consistent must check it itself.
        /// </summary>
        private string _productCode;
        private string _productAmount;
        private string _unitPrice;
        private string _quantity;
        private string _unitOfMeasure;

        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        /// <value>The product code.</value>
        public string ProductCode
        {
            get
            {
                return this._productCode;
            }
            set
            {
                this._productCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the product amount.
        /// </summary>
        /// <value>The product amount.</value>
        public string ProductAmount
        {
            get
            {
                return this._productAmount;
            }
            set
            {
                this._productAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the unit price.
        /// </summary>
        /// <value>The unit price.</value>
        public string UnitPrice
        {
            get
            {
                return this._unitPrice;
            }
            set
            {
                this._unitPrice = value;
            }
        }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public string Quantity
        {
            get
            {
                return this._quantity;
            }
            set
            {
                this._quantity = value;
            }
        }

        /// <summary>
        /// Gets or sets the unit of measure.
        /// </summary>
        /// <value>The unit of measure.</value>
        public string UnitOfMeasure
        {
            get
            {
                return this._unitOfMeasure;
            }
            set
            {
                this._unitOfMeasure = value;
            }
        }
    } // End of Class FleetData
}
