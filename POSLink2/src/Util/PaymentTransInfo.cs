namespace POSLink2.Util
{
    /// <summary>
    /// Class PaymentTransInfo.
    /// </summary>
    public class PaymentTransInfo : TransInfo
    {
        /// <summary>
        /// The _discount amount
        /// </summary>
        private string _discountAmount;

        /// <summary>
        /// The _charged amount
        /// </summary>
        private string _chargedAmount;

        /// <summary>
        /// The _signature status
        /// </summary>
        private string _signatureStatus;

        /// <summary>
        /// The _FPS
        /// </summary>
        private string _fps;

        /// <summary>
        /// The _FPS signature
        /// </summary>
        private string _fpsSignature;

        /// <summary>
        /// The _FPS receipt
        /// </summary>
        private string _fpsReceipt;

        /// <summary>
        /// The _token
        /// </summary>
        private string _token;

        /// <summary>
        /// The _h reference
        /// </summary>
        private string _hRef;

        /// <summary>
        /// The _sn
        /// </summary>
        private string _sn;

        /// <summary>
        /// The _settlement date
        /// </summary>
        private string _settlementDate;

        /// <summary>
        /// The _host echo data
        /// </summary>
        private string _hostEchoData;

        /// <summary>
        /// The _pin status number
        /// </summary>
        private string _pinStatusNum;

        /// <summary>
        /// The _validation code
        /// </summary>
        private string _validationCode;

        /// <summary>
        /// The _user language status
        /// </summary>
        private string _userLanguageStatus;

        /// <summary>
        /// The _global uid
        /// </summary>
        private string _globalUid;

        /// <summary>
        /// The original tip
        /// </summary>
        private string _origTip;

        /// <summary>
        /// The EDC type
        /// </summary>
        private string _edcType;

        /// <summary>
        /// The _addl rsp data information
        /// </summary>
        private AddlRspData _addlRspDataInfo;

        /// <summary>
        /// The signature data
        /// </summary>
        private string _signatureData;

        /// <summary>
        /// The print line 1
        /// </summary>
        private string _printLine1;

        /// <summary>
        /// The print line 2
        /// </summary>
        private string _printLine2;

        /// <summary>
        /// The print line 3
        /// </summary>
        private string _printLine3;

        /// <summary>
        /// The print line 4
        /// </summary>
        private string _printLine4;

        /// <summary>
        /// The print line 5
        /// </summary>
        private string _printLine5;

        /// <summary>
        /// The ewic benefit expd
        /// </summary>
        private string _ewicBenefitExpd;

        /// <summary>
        /// The ewic balance
        /// </summary>
        private string _ewicBalance;

        /// <summary>
        /// The ewic detail
        /// </summary>
        private string _ewicDetail;

        /// <summary>
        /// 已冲正金额
        /// </summary>
        private string _reverseAmount;

        /// <summary>
        /// 冲正状态
        /// </summary>
        private string _reversalStatus;

        /// <summary>
        /// Gets or sets the discount amount.
        /// </summary>
        /// <value>The discount amount.</value>
        public string DiscountAmount
        {
            // DiscountAmount and ChargedAmount come from DISAMT and CHGAMT and are stored as the
            // strings given. Nothing here computes one from the other. Both are mirrored into
            // ReportTransInfo.
            get
            {
                return this._discountAmount;
            }
            set
            {
                this._discountAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the charged amount.
        /// </summary>
        /// <value>The charged amount.</value>
        public string ChargedAmount
        {
            get
            {
                return this._chargedAmount;
            }
            set
            {
                this._chargedAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the signature status.
        /// </summary>
        /// <value>The signature status.</value>
        public string SignatureStatus
        {
            get
            {
                return this._signatureStatus;
            }
            set
            {
                this._signatureStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets the FPS.
        /// </summary>
        /// <value>The FPS.</value>
        public string Fps
        {
            // The three FPS values come from FPS, FPSSIGN and FPSRECEIPT and are mirrored into
            // ReportTransInfo with the same strings.
            get
            {
                return this._fps;
            }
            set
            {
                this._fps = value;
            }
        }

        /// <summary>
        /// Gets or sets the FPS signature.
        /// </summary>
        /// <value>The FPS signature.</value>
        public string FpsSignature
        {
            get
            {
                return this._fpsSignature;
            }
            set
            {
                this._fpsSignature = value;
            }
        }

        /// <summary>
        /// Gets or sets the FPS receipt.
        /// </summary>
        /// <value>The FPS receipt.</value>
        public string FpsReceipt
        {
            get
            {
                return this._fpsReceipt;
            }
            set
            {
                this._fpsReceipt = value;
            }
        }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        public string Token
        {
            // Token and HRef are mirrored into ReportTransInfo. HRef matches only the mixed-case
            // "HRef" entry name.
            get
            {
                return this._token;
            }
            set
            {
                this._token = value;
            }
        }

        /// <summary>
        /// Gets or sets the h reference.
        /// </summary>
        /// <value>The h reference.</value>
        public string HRef
        {
            get
            {
                return this._hRef;
            }
            set
            {
                this._hRef = value;
            }
        }

        /// <summary>
        /// Gets or sets the sn.
        /// </summary>
        /// <value>The sn.</value>
        public string Sn
        {
            // Sn through GlobalUid are also mirrored into ReportTransInfo. Besides SN and
            // GLOBALUID, they are filled by SETTLEMENTDATE, HOSTECHODATA, PINSTATUSNUM, VALCODE
            // and USERLANGUAGESTATUS.
            get
            {
                return this._sn;
            }
            set
            {
                this._sn = value;
            }
        }

        /// <summary>
        /// Gets or sets the settlement date.
        /// </summary>
        /// <value>The settlement date.</value>
        public string SettlementDate
        {
            get
            {
                return this._settlementDate;
            }
            set
            {
                this._settlementDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the host echo data.
        /// </summary>
        /// <value>The host echo data.</value>
        public string HostEchoData
        {
            get
            {
                return this._hostEchoData;
            }
            set
            {
                this._hostEchoData = value;
            }
        }

        /// <summary>
        /// Gets or sets the pin status number.
        /// </summary>
        /// <value>The pin status number.</value>
        public string PinStatusNum
        {
            get
            {
                return this._pinStatusNum;
            }
            set
            {
                this._pinStatusNum = value;
            }
        }

        /// <summary>
        /// Gets or sets the validation code.
        /// </summary>
        /// <value>The validation code.</value>
        public string ValidationCode
        {
            // Filled from VALCODE, which is a shorter name than the property.
            get
            {
                return this._validationCode;
            }
            set
            {
                this._validationCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the user language status.
        /// </summary>
        /// <value>The user language status.</value>
        public string UserLanguageStatus
        {
            get
            {
                return this._userLanguageStatus;
            }
            set
            {
                this._userLanguageStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets the global uid.
        /// </summary>
        /// <value>The global uid.</value>
        public string GlobalUid
        {
            get
            {
                return this._globalUid;
            }
            set
            {
                this._globalUid = value;
            }
        }

        /// <summary>
        /// Gets or sets the original tip.
        /// </summary>
        /// <value>
        /// The original tip.
        /// </value>
        public string OrigTip
        {
            // From OrigTip onward, except AddlRspDataInfo, the values exist only on this class.
            // Unpack does not copy them to ReportTransInfo.
            get
            {
                return this._origTip;
            }
            set
            {
                this._origTip = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the edc.
        /// </summary>
        /// <value>
        /// The type of the edc.
        /// </value>
        public string EdcType
        {
            get
            {
                return this._edcType;
            }
            set
            {
                this._edcType = value;
            }
        }

        /// <summary>
        /// Gets or sets the addl response data information.
        /// </summary>
        /// <value>
        /// The addl response data information.
        /// </value>
        public AddlRspData AddlRspDataInfo
        {
            // Set only when an ADDLRSPDATA entry is unpacked, and then to a freshly parsed value,
            // so a later ADDLRSPDATA replaces it whole. Until then it keeps its default. Unpack
            // gives ReportTransInfo.AddlRspDataInfo the value it builds here as well.
            get
            {
                return this._addlRspDataInfo;
            }
            set
            {
                this._addlRspDataInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the signature data.
        /// </summary>
        /// <value>The signature data.</value>
        public string SignatureData
        {
            // Taken from SIGNDATA and kept as one string with no decoding.
            get
            {
                return this._signatureData;
            }
            set
            {
                this._signatureData = value;
            }
        }

        /// <summary>
        /// Gets or sets the print line1.
        /// </summary>
        /// <value>The print line1.</value>
        public string PrintLine1
        {
            // The five print lines are set independently, so any of them may be null while a later
            // one is set. Code that prints them in order must allow for gaps.
            get
            {
                return this._printLine1;
            }
            set
            {
                this._printLine1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the print line2.
        /// </summary>
        /// <value>The print line2.</value>
        public string PrintLine2
        {
            get
            {
                return this._printLine2;
            }
            set
            {
                this._printLine2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the print line3.
        /// </summary>
        /// <value>The print line3.</value>
        public string PrintLine3
        {
            get
            {
                return this._printLine3;
            }
            set
            {
                this._printLine3 = value;
            }
        }

        /// <summary>
        /// Gets or sets the print line4.
        /// </summary>
        /// <value>The print line4.</value>
        public string PrintLine4
        {
            get
            {
                return this._printLine4;
            }
            set
            {
                this._printLine4 = value;
            }
        }

        /// <summary>
        /// Gets or sets the print line5.
        /// </summary>
        /// <value>The print line5.</value>
        public string PrintLine5
        {
            get
            {
                return this._printLine5;
            }
            set
            {
                this._printLine5 = value;
            }
        }

        /// <summary>
        /// Gets or sets the ewic benefit expd.
        /// </summary>
        /// <value>The ewic benefit expd.</value>
        public string EwicBenefitExpd
        {
            // The eWIC values come from EWICBENEFITEXPD, EWICBALANCE and EWICDETAIL and are stored
            // unparsed.
            get
            {
                return this._ewicBenefitExpd;
            }
            set
            {
                this._ewicBenefitExpd = value;
            }
        }

        /// <summary>
        /// Gets or sets the ewic balance.
        /// </summary>
        /// <value>The ewic balance.</value>
        public string EwicBalance
        {
            get
            {
                return this._ewicBalance;
            }
            set
            {
                this._ewicBalance = value;
            }
        }

        /// <summary>
        /// Gets or sets the ewic detail.
        /// </summary>
        /// <value>The ewic detail.</value>
        public string EwicDetail
        {
            get
            {
                return this._ewicDetail;
            }
            set
            {
                this._ewicDetail = value;
            }
        }

        /// <summary>
        /// Gets or sets the reverse amount.
        /// </summary>
        /// <value>
        /// The reverse amount.
        /// </value>
        public string ReverseAmount
        {
            // Filled from REVERSEDAMT. ReversalStatus below comes from REVERSALSTATUSNUM.
            get
            {
                return this._reverseAmount;
            }
            set
            {
                this._reverseAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the reversal status.
        /// </summary>
        /// <value>
        /// The reversal status.
        /// </value>
        public string ReversalStatus
        {
            get
            {
                return this._reversalStatus;
            }
            set
            {
                this._reversalStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets the token serial number.
        /// </summary>
        /// <value>
        /// The token serial number.
        /// </value>
        public string TokenSerialNum
        {
            // Filled from TOKENSERIALNUMBER. Its backing field is declared after this property,
            // which C# allows because member order inside a class has no effect.
            get
            {
                return this._tokenSerialNum;
            }
            set
            {
                this._tokenSerialNum = value;
            }
        }

        /// <summary>
        /// The _token serial number
        /// </summary>
        private string _tokenSerialNum;
    } // End of Class PaymentTransInfo
}
