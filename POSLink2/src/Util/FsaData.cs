namespace POSLink2.Util
{
    /// <summary>
    /// Class FsaData.
    /// </summary>
    public class FsaData
    {
        /// <summary>
        /// The health care amount
        /// </summary>
        private string _healthCareAmount;

        /// <summary>
        /// The rx amount
        /// </summary>
        private string _rxAmount;

        /// <summary>
        /// The vision amount
        /// </summary>
        private string _visionAmount;

        /// <summary>
        /// The dental amount
        /// </summary>
        private string _dentalAmount;

        /// <summary>
        /// The clinical amount
        /// </summary>
        private string _clinicalAmount;

        /// <summary>
        /// The copay amount
        /// </summary>
        private string _copayAmount;

        /// <summary>
        /// The transit amount
        /// </summary>
        private string _transitAmount;

        /// <summary>
        /// The over the counter amount
        /// </summary>
        private string _overTheCounterAmount;

        /// <summary>
        /// Gets or sets the health care amount.
        /// </summary>
        /// <value>The health care amount.</value>
        public string HealthCareAmount
        {
            // Each of the eight amounts is a separate string, stored exactly as assigned with no
            // parsing, trimming or validation. The class keeps no total and does not check that
            // any amounts add up, so each one can be set or left out independently. An unset
            // amount stays null, which a caller must tell apart from an empty string or a zero
            // value.
            get
            {
                return this._healthCareAmount;
            }
            set
            {
                this._healthCareAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the rx amount.
        /// </summary>
        /// <value>The rx amount.</value>
        public string RxAmount
        {
            get
            {
                return this._rxAmount;
            }
            set
            {
                this._rxAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the vision amount.
        /// </summary>
        /// <value>The vision amount.</value>
        public string VisionAmount
        {
            get
            {
                return this._visionAmount;
            }
            set
            {
                this._visionAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the dental amount.
        /// </summary>
        /// <value>The dental amount.</value>
        public string DentalAmount
        {
            get
            {
                return this._dentalAmount;
            }
            set
            {
                this._dentalAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the clinical amount.
        /// </summary>
        /// <value>The clinical amount.</value>
        public string ClinicalAmount
        {
            get
            {
                return this._clinicalAmount;
            }
            set
            {
                this._clinicalAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the copay amount.
        /// </summary>
        /// <value>The copay amount.</value>
        public string CopayAmount
        {
            get
            {
                return this._copayAmount;
            }
            set
            {
                this._copayAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the transit amount.
        /// </summary>
        /// <value>The transit amount.</value>
        public string TransitAmount
        {
            get
            {
                return this._transitAmount;
            }
            set
            {
                this._transitAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the over the counter amount.
        /// </summary>
        /// <value>The over the counter amount.</value>
        public string OverTheCounterAmount
        {
            get
            {
                return this._overTheCounterAmount;
            }
            set
            {
                this._overTheCounterAmount = value;
            }
        }
    } // End of Class FsaData
}
