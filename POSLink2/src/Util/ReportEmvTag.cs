namespace POSLink2.Util
{
    /// <summary>
    /// Class ReportEmvTag.
    /// </summary>
    public class ReportEmvTag : EmvTag
    {
        /// <summary>
        /// The _TC
        /// </summary>
        private string _tc;

        /// <summary>
        /// The _TVR
        /// </summary>
        private string _tvr;

        /// <summary>
        /// The _aid
        /// </summary>
        private string _aid;

        /// <summary>
        /// The _tsi
        /// </summary>
        private string _tsi;

        /// <summary>
        /// The _atc
        /// </summary>
        private string _atc;

        /// <summary>
        /// The _application label
        /// </summary>
        private string _appLabel;

        /// <summary>
        /// The _application prefer name
        /// </summary>
        private string _appPreferName;

        /// <summary>
        /// The _iad
        /// </summary>
        private string _iad;

        /// <summary>
        /// The _arc
        /// </summary>
        private string _arc;

        /// <summary>
        /// The _cid
        /// </summary>
        private string _cid;

        /// <summary>
        /// The _CVM
        /// </summary>
        private string _cvm;

        /// <summary>
        /// The _arqc
        /// </summary>
        private string _arqc;

        /// <summary>
        /// The _pan sequence number
        /// </summary>
        private string _panSequenceNumber;

        /// <summary>
        /// Gets or sets the tc.
        /// </summary>
        /// <value>The tc.</value>
        public string Tc
        {
            // Each value here is written by AdditionalInfoRspSplit.Unpack from the same entry as
            // the PaymentEmvTag property of the same name, so after unpacking the two hold equal
            // strings. Only this subset is kept; AC, AIP, AVN and the other payment-only keys
            // never reach this class. A property stays null while its entry is absent or empty.
            get
            {
                return this._tc;
            }
            set
            {
                this._tc = value;
            }
        }

        /// <summary>
        /// Gets or sets the TVR.
        /// </summary>
        /// <value>The TVR.</value>
        public string Tvr
        {
            get
            {
                return this._tvr;
            }
            set
            {
                this._tvr = value;
            }
        }

        /// <summary>
        /// Gets or sets the aid.
        /// </summary>
        /// <value>The aid.</value>
        public string Aid
        {
            get
            {
                return this._aid;
            }
            set
            {
                this._aid = value;
            }
        }

        /// <summary>
        /// Gets or sets the tsi.
        /// </summary>
        /// <value>The tsi.</value>
        public string Tsi
        {
            get
            {
                return this._tsi;
            }
            set
            {
                this._tsi = value;
            }
        }

        /// <summary>
        /// Gets or sets the atc.
        /// </summary>
        /// <value>The atc.</value>
        public string Atc
        {
            get
            {
                return this._atc;
            }
            set
            {
                this._atc = value;
            }
        }

        /// <summary>
        /// Gets or sets the application label.
        /// </summary>
        /// <value>The application label.</value>
        public string AppLabel
        {
            get
            {
                return this._appLabel;
            }
            set
            {
                this._appLabel = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the application prefer.
        /// </summary>
        /// <value>
        /// The name of the application prefer.
        /// </value>
        public string AppPreferName
        {
            get
            {
                return this._appPreferName;
            }
            set
            {
                this._appPreferName = value;
            }
        }

        /// <summary>
        /// Gets or sets the iad.
        /// </summary>
        /// <value>The iad.</value>
        public string Iad
        {
            get
            {
                return this._iad;
            }
            set
            {
                this._iad = value;
            }
        }

        /// <summary>
        /// Gets or sets the arc.
        /// </summary>
        /// <value>The arc.</value>
        public string Arc
        {
            get
            {
                return this._arc;
            }
            set
            {
                this._arc = value;
            }
        }

        /// <summary>
        /// Gets or sets the cid.
        /// </summary>
        /// <value>The cid.</value>
        public string Cid
        {
            get
            {
                return this._cid;
            }
            set
            {
                this._cid = value;
            }
        }

        /// <summary>
        /// Gets or sets the CVM.
        /// </summary>
        /// <value>The CVM.</value>
        public string Cvm
        {
            // Cvm also receives the same value as AdditionalInfoRspSplit.Cvm.
            get
            {
                return this._cvm;
            }
            set
            {
                this._cvm = value;
            }
        }

        /// <summary>
        /// Gets or sets the arqc.
        /// </summary>
        /// <value>The arqc.</value>
        public string Arqc
        {
            get
            {
                return this._arqc;
            }
            set
            {
                this._arqc = value;
            }
        }

        /// <summary>
        /// Gets or sets the pan sequence number.
        /// </summary>
        /// <value>The pan sequence number.</value>
        public string PanSequenceNumber
        {
            // Filled from PANSEQNUM, the last value this class shares with the payment tag.
            get
            {
                return this._panSequenceNumber;
            }
            set
            {
                this._panSequenceNumber = value;
            }
        }
    } // End of Class ReportEmvTag
}
