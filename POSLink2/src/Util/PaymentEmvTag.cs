namespace POSLink2.Util
{
    /// <summary>
    /// Class PaymentEmvTag.
    /// </summary>
    public class PaymentEmvTag : EmvTag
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
        /// The _ac
        /// </summary>
        private string _ac;

        /// <summary>
        /// The _aip
        /// </summary>
        private string _aip;

        /// <summary>
        /// The _avn
        /// </summary>
        private string _avn;

        /// <summary>
        /// The _issuer authentication data
        /// </summary>
        private string _issuerAuthData;

        /// <summary>
        /// The _Cdol2
        /// </summary>
        private string _cdol2;

        /// <summary>
        /// The _hred
        /// </summary>
        private string _hred;

        /// <summary>
        /// The _TAC default
        /// </summary>
        private string _tacDefault;

        /// <summary>
        /// The _TAC denial
        /// </summary>
        private string _tacDenial;

        /// <summary>
        /// The _TAC online
        /// </summary>
        private string _tacOnline;

        /// <summary>
        /// The _iac default
        /// </summary>
        private string _iacDefault;

        /// <summary>
        /// The _iac denial
        /// </summary>
        private string _iacDenial;

        /// <summary>
        /// The _iac online
        /// </summary>
        private string _iacOnline;

        /// <summary>
        /// The _auc
        /// </summary>
        private string _auc;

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
            // Every value here is a raw string copied by AdditionalInfoRspSplit.Unpack from the
            // entry named after it (TC, TVR, AID and so on). No setter decodes a value or checks
            // its length. A property stays null until its key arrives with a non-empty value.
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
            // AppLabel is filled from APPLAB and AppPreferName below from APPPN, so the property
            // names do not match the entry names.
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
            // Unpack writes the CVM entry here, to ReportEmvTag.Cvm and to
            // AdditionalInfoRspSplit.Cvm at once. The three only differ if one is set directly
            // afterwards.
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
            // Arqc and every property above it also exist on ReportEmvTag and get the same value
            // there. Ac through Auc below exist only on this class.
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
        /// Gets or sets the ac.
        /// </summary>
        /// <value>The ac.</value>
        public string Ac
        {
            // From Ac to Auc the values are held only here, with no counterpart on the report tag.
            // Code that reads the report tag cannot see AC, AIP, AVN, IAUTHD, CDOL2, HRED, the TAC
            // and IAC values or AUC.
            get
            {
                return this._ac;
            }
            set
            {
                this._ac = value;
            }
        }

        /// <summary>
        /// Gets or sets the aip.
        /// </summary>
        /// <value>The aip.</value>
        public string Aip
        {
            get
            {
                return this._aip;
            }
            set
            {
                this._aip = value;
            }
        }

        /// <summary>
        /// Gets or sets the avn.
        /// </summary>
        /// <value>The avn.</value>
        public string Avn
        {
            get
            {
                return this._avn;
            }
            set
            {
                this._avn = value;
            }
        }

        /// <summary>
        /// Gets or sets the issuer authentication data.
        /// </summary>
        /// <value>The issuer authentication data.</value>
        public string IssuerAuthData
        {
            // Filled from the IAUTHD entry, not from a key with this property's name.
            get
            {
                return this._issuerAuthData;
            }
            set
            {
                this._issuerAuthData = value;
            }
        }

        /// <summary>
        /// Gets or sets the cdol2.
        /// </summary>
        /// <value>The cdol2.</value>
        public string Cdol2
        {
            get
            {
                return this._cdol2;
            }
            set
            {
                this._cdol2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the hred.
        /// </summary>
        /// <value>The hred.</value>
        public string Hred
        {
            get
            {
                return this._hred;
            }
            set
            {
                this._hred = value;
            }
        }

        /// <summary>
        /// Gets or sets the tac default.
        /// </summary>
        /// <value>The tac default.</value>
        public string TacDefault
        {
            // The three TAC values come from TACDEFAULT, TACDENIAL and TACONLINE, and the three
            // IAC values below from IACDEFAULT, IACDENIAL and IACONLINE. Each is set
            // independently, so any subset may be present.
            get
            {
                return this._tacDefault;
            }
            set
            {
                this._tacDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets the tac denial.
        /// </summary>
        /// <value>The tac denial.</value>
        public string TacDenial
        {
            get
            {
                return this._tacDenial;
            }
            set
            {
                this._tacDenial = value;
            }
        }

        /// <summary>
        /// Gets or sets the tac online.
        /// </summary>
        /// <value>The tac online.</value>
        public string TacOnline
        {
            get
            {
                return this._tacOnline;
            }
            set
            {
                this._tacOnline = value;
            }
        }

        /// <summary>
        /// Gets or sets the iac default.
        /// </summary>
        /// <value>The iac default.</value>
        public string IacDefault
        {
            get
            {
                return this._iacDefault;
            }
            set
            {
                this._iacDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets the iac denial.
        /// </summary>
        /// <value>The iac denial.</value>
        public string IacDenial
        {
            get
            {
                return this._iacDenial;
            }
            set
            {
                this._iacDenial = value;
            }
        }

        /// <summary>
        /// Gets or sets the iac online.
        /// </summary>
        /// <value>The iac online.</value>
        public string IacOnline
        {
            get
            {
                return this._iacOnline;
            }
            set
            {
                this._iacOnline = value;
            }
        }

        /// <summary>
        /// Gets or sets the auc.
        /// </summary>
        /// <value>The auc.</value>
        public string Auc
        {
            get
            {
                return this._auc;
            }
            set
            {
                this._auc = value;
            }
        }

        /// <summary>
        /// Gets or sets the pan sequence number.
        /// </summary>
        /// <value>The pan sequence number.</value>
        public string PanSequenceNumber
        {
            // Filled from PANSEQNUM and shared with ReportEmvTag, unlike the payment-only values
            // just above it.
            get
            {
                return this._panSequenceNumber;
            }
            set
            {
                this._panSequenceNumber = value;
            }
        }
    } // End of Class PaymentEmvTag
}
