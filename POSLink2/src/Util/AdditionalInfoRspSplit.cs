/*
 * Parses the additional-information part of a terminal response into typed holder objects. Both
 * parsers split their input on the control character 31. VasRsp reads the first three pieces by
 * position into its three strings. AdditionalInfoRspSplit treats each piece as a KEY=value pair
 * and routes the value, by exact key match, into its restaurant, payment, report, card,
 * multi-merchant, EMV, fleet and device holders or into its own string fields. Its constructor
 * creates every holder, because Unpack only writes into them. Nothing is cleared between Unpack
 * calls, so repeated calls merge their values.
 */
namespace POSLink2.Util
{
    using System;

    /// <summary>
    /// Class VasRsp.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("458C55D2-ED79-45A8-82EF-B5592E745EA9")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class VasRsp
    {
        /// <summary>
        /// Holds the first piece of the split VAS string; UnPack sets it, and VasCode can also set
        /// it directly.
        /// </summary>
        private string _vasCode;
        /// <summary>
        /// Holds the second piece of the split VAS string; UnPack sets it, and VasData can also set
        /// it directly.
        /// </summary>
        private string _vasData;
        /// <summary>
        /// Holds the third piece of the split VAS string; UnPack sets it, and NdefData can also set
        /// it directly.
        /// </summary>
        private string _ndefData;

        /// <summary>
        /// Initializes a new instance of the <see cref="VasRsp"/> class.
        /// </summary>
        public VasRsp()
        {
        }

        #region Method

        /// <summary>
        /// Unpacks the specified strVasInfo.
        /// </summary>
        /// <param name="strVasInfo">The string vas information.</param>
        /// <returns>Always <c>true</c>.</returns>
        internal bool UnPack(string strVasInfo)
        {
            // Split on character 31 turns "A<31>B<31>C" into {"A","B","C"}, and that array passes
            // through Common.FillStringArray. The three reads below index 0, 1 and 2 with no
            // bounds check, so the returned array must hold at least three entries or an
            // IndexOutOfRangeException is thrown. A null strVasInfo throws NullReferenceException
            // at Split. Elements past index 2 are never read.
            var vasInfo = Common.FillStringArray(strVasInfo.Split(new[] { (char)31 }));
            // Only position ties a value to its field; there are no keys, so pieces sent in
            // another order land in the wrong properties.
            this._vasCode = vasInfo[0];
            this._vasData = vasInfo[1];
            this._ndefData = vasInfo[2];
            // The result is a constant, so callers cannot use it to detect a short or malformed
            // input; problems show up only as exceptions.
            return true;
        }

        #endregion
        /// <summary>
        /// Gets or sets the vas code.
        /// </summary>
        /// <value>The vas code.</value>
        public string VasCode
        {
            get
            {
                return this._vasCode;
            }
            // A value set here is replaced by the next UnPack, which assigns all three fields
            // every time it completes.
            set
            {
                this._vasCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the vas data.
        /// </summary>
        /// <value>The vas data.</value>
        public string VasData
        {
            get
            {
                return this._vasData;
            }
            set
            {
                this._vasData = value;
            }
        }

        /// <summary>
        /// Gets or sets the NDEF data.
        /// </summary>
        /// <value>
        /// The NDEF data.
        /// </value>
        public string NdefData
        {
            get
            {
                return this._ndefData;
            }
            // As with the other two properties, the next UnPack call overwrites whatever was set
            // here.
            set
            {
                this._ndefData = value;
            }
        }
    } // End of Class VasRsp

    /// <summary>
    /// AdditionalInfoRspSplit class
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <listheader><description>[Name]: AdditionalInfoRspSplit</description></listheader>
    /// <item>
    /// <description>[Description]:
    ///     Class AdditionalInfoRspSplit.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    internal class AdditionalInfoRspSplit
    {
        #region Field

        /// <summary>
        /// The _restaurant
        /// </summary>
        private Restaurant _restaurant;

        /// <summary>
        /// The _payment trans information
        /// </summary>
        private PaymentTransInfo _paymentTransInfo;

        /// <summary>
        /// The _report trans information
        /// </summary>
        private ReportTransInfo _reportTransInfo;

        /// <summary>
        /// The _card information
        /// </summary>
        private CardInfo _cardInfo;

        /// <summary>
        /// The _multi merchant
        /// </summary>
        private MultiMerchant _multiMerchant;

        /// <summary>
        /// The _payment emv tag
        /// </summary>
        private PaymentEmvTag _paymentEmvTag;

        /// <summary>
        /// The _report emv tag
        /// </summary>
        private ReportEmvTag _reportEmvTag;

        /// <summary>
        /// The _fleet card
        /// </summary>
        private FleetCard _fleetCard;

        /// <summary>
        /// The _device information
        /// </summary>
        private DeviceInfo _deviceInfo;

        /// <summary>
        /// The _failed trans no
        /// </summary>
        private string _failedTransNO;

        /// <summary>
        /// The _failed count
        /// </summary>
        private string _failedCount;

        /// <summary>
        /// The _saf failed count
        /// </summary>
        private string _safFailedCount;

        /// <summary>
        /// The _saf failed total
        /// </summary>
        private string _safFailedTotal;

        /// <summary>
        /// The _CVM
        /// </summary>
        private string _cvm;

        /// <summary>
        /// The _txn result
        /// </summary>
        private string _txnResult;

        /// <summary>
        /// The _txn path
        /// </summary>
        private string _txnPath;

        /// <summary>
        /// The issuer script results
        /// </summary>
        private string _issuerScriptResults;

        /// <summary>
        /// The cardholder name
        /// </summary>
        private string _cardHolder;

        /// <summary>
        /// The application name
        /// </summary>
        private string _appName;

        /// <summary>
        /// The application version
        /// </summary>
        private string _appVersion;

        /// <summary>
        /// The WiFi mac
        /// </summary>
        private string _wifiMac;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the restaurant.
        /// </summary>
        /// <value>The restaurant.</value>
        internal Restaurant Restaurant
        {
            get
            {
                return this._restaurant;
            }
            // Replacing the holder sends later Unpack writes for TABLE, GUEST and TICKET into the
            // new object. Assigning null makes any of those keys throw NullReferenceException on
            // the next Unpack.
            set
            {
                this._restaurant = value;
            }
        }

        /// <summary>
        /// Gets or sets the payment trans information.
        /// </summary>
        /// <value>The payment trans information.</value>
        internal PaymentTransInfo PaymentTransInfo
        {
            get
            {
                return this._paymentTransInfo;
            }
            // Replacing this holder separates it from ReportTransInfo. Keys written to both go
            // into whichever objects are current when Unpack runs, so the two only agree for keys
            // parsed after the swap.
            set
            {
                this._paymentTransInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the report trans information.
        /// </summary>
        /// <value>The report trans information.</value>
        internal ReportTransInfo ReportTransInfo
        {
            get
            {
                return this._reportTransInfo;
            }
            set
            {
                this._reportTransInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the card information.
        /// </summary>
        /// <value>The card information.</value>
        internal CardInfo CardInfo
        {
            get
            {
                return this._cardInfo;
            }
            set
            {
                this._cardInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the multi merchant.
        /// </summary>
        /// <value>The multi merchant.</value>
        internal MultiMerchant MultiMerchant
        {
            get
            {
                return this._multiMerchant;
            }
            set
            {
                this._multiMerchant = value;
            }
        }

        /// <summary>
        /// Gets or sets the payment emv tag.
        /// </summary>
        /// <value>The payment emv tag.</value>
        internal PaymentEmvTag PaymentEmvTag
        {
            get
            {
                return this._paymentEmvTag;
            }
            set
            {
                this._paymentEmvTag = value;
            }
        }

        /// <summary>
        /// Gets or sets the report emv tag.
        /// </summary>
        /// <value>The report emv tag.</value>
        internal ReportEmvTag ReportEmvTag
        {
            get
            {
                return this._reportEmvTag;
            }
            // Assigning null here makes every EMV key that Unpack writes to both tags throw
            // NullReferenceException before the payment-only keys are reached.
            set
            {
                this._reportEmvTag = value;
            }
        }

        /// <summary>
        /// Gets or sets the fleet card.
        /// </summary>
        /// <value>The fleet card.</value>
        internal FleetCard FleetCard
        {
            get
            {
                return this._fleetCard;
            }
            set
            {
                this._fleetCard = value;
            }
        }

        /// <summary>
        /// Gets or sets the device information.
        /// </summary>
        /// <value>The device information.</value>
        internal DeviceInfo DeviceInfo
        {
            get
            {
                return this._deviceInfo;
            }
            // Unpack writes APPNAME, APPVERSION and WIFIMAC both into this holder and into this
            // class's own fields. Replacing the holder after parsing leaves the two copies out of
            // step.
            set
            {
                this._deviceInfo = value;
            }
        }

        /// <summary>
        /// Gets or sets the failed trans no.
        /// </summary>
        /// <value>The failed trans no.</value>
        internal string FailedTransNO
        {
            get
            {
                return this._failedTransNO;
            }
            // Unpack fills this through the property rather than the field; the setter is a plain
            // store, so the effect is the same.
            set
            {
                this._failedTransNO = value;
            }
        }

        /// <summary>
        /// Gets or sets the failed count.
        /// </summary>
        /// <value>The failed count.</value>
        internal string FailedCount
        {
            get
            {
                return this._failedCount;
            }
            set
            {
                this._failedCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the saf failed count.
        /// </summary>
        /// <value>The saf failed count.</value>
        internal string SafFailedCount
        {
            get
            {
                return this._safFailedCount;
            }
            set
            {
                this._safFailedCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the saf failed total.
        /// </summary>
        /// <value>The saf failed total.</value>
        internal string SafFailedTotal
        {
            get
            {
                return this._safFailedTotal;
            }
            set
            {
                this._safFailedTotal = value;
            }
        }

        /// <summary>
        /// Gets or sets the CVM.
        /// </summary>
        /// <value>The CVM.</value>
        internal string Cvm
        {
            get
            {
                return this._cvm;
            }
            // Setting Cvm here changes only this field. PaymentEmvTag.Cvm and ReportEmvTag.Cvm
            // keep the value from the last parsed CVM key.
            set
            {
                this._cvm = value;
            }
        }

        /// <summary>
        /// Gets or sets the txn result.
        /// </summary>
        /// <value>The txn result.</value>
        internal string TxnResult
        {
            get
            {
                return this._txnResult;
            }
            set
            {
                this._txnResult = value;
            }
        }

        /// <summary>
        /// Gets or sets the txn path.
        /// </summary>
        /// <value>The txn path.</value>
        internal string TxnPath
        {
            get
            {
                return this._txnPath;
            }
            set
            {
                this._txnPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the issuer script results.
        /// </summary>
        /// <value>
        /// The issuer script results.
        /// </value>
        internal string IssuerScriptResults
        {
            get
            {
                return this._issuerScriptResults;
            }
            set
            {
                this._issuerScriptResults = value;
            }
        }

        /// <summary>
        /// Gets or sets the cardholder name.
        /// </summary>
        /// <value>
        /// The cardholder name.
        /// </value>
        internal string CardHolder
        {
            get
            {
                return this._cardHolder;
            }
            set
            {
                this._cardHolder = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        internal string AppName
        {
            get
            {
                return this._appName;
            }
            // Setting AppName here does not touch DeviceInfo.AppName; only Unpack writes both.
            set
            {
                this._appName = value;
            }
        }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        internal string AppVersion
        {
            get
            {
                return this._appVersion;
            }
            set
            {
                this._appVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the wifi mac.
        /// </summary>
        /// <value>
        /// The wifi mac.
        /// </value>
        internal string WifiMac
        {
            get
            {
                return this._wifiMac;
            }
            set
            {
                this._wifiMac = value;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Initializes a new instance of the <see cref="AdditionalInfoRspSplit"/> class.
        /// </summary>
        internal AdditionalInfoRspSplit()
        {
            // Every holder is created here because Unpack assigns through them without null
            // checks. Leaving any one out would make the first key routed to it throw
            // NullReferenceException. The plain string fields stay null until a matching key
            // arrives, so callers see null, not an empty string, for keys absent from the
            // response.
            this._restaurant = new Restaurant();
            // The payment and report transaction holders are separate objects. Unpack writes each
            // shared key into both explicitly, and payment-only keys into the payment holder
            // alone.
            this._paymentTransInfo = new PaymentTransInfo();
            this._reportTransInfo = new ReportTransInfo();
            this._cardInfo = new CardInfo();
            this._multiMerchant = new MultiMerchant();
            // The two EMV holders are likewise separate. ReportEmvTag receives only the thirteen
            // keys that Unpack duplicates into it.
            this._paymentEmvTag = new PaymentEmvTag();
            this._reportEmvTag = new ReportEmvTag();
            this._fleetCard = new FleetCard();
            // DeviceInfo is the only holder whose values Unpack also copies into this class's own
            // fields.
            this._deviceInfo = new DeviceInfo();
        }

        /// <summary>
        /// 分割回传的附加信息
        /// </summary>
        /// <param name="response">回传的附加信息</param>
        internal void Unpack(string response)
        {
            // A null response throws NullReferenceException here. An empty response splits into
            // one empty piece that the position check skips, so nothing changes. Adjacent
            // separators also produce empty pieces that are skipped.
            string[] ary = response.Split(new[] { (char)31 });

            // Pieces are handled left to right. When a key appears more than once, the later value
            // overwrites the earlier one in every target it is routed to.
            for (int x = 0; x < ary.Length; x++)
            {
                // Only the first '=' counts, so a value may itself contain '='. For "HRef=a=b" the
                // key is "HRef" and the value is "a=b".
                int intPosition = ary[x].IndexOf("=");
                // The piece is kept only if '=' exists, is not the first character (the key is
                // non-empty) and is not the last (the value is non-empty). "TABLE=12" has position
                // 5 and length 8, and 5 < 7 and 5 > 0, so it passes. "TABLE=" fails because 5 < 5
                // is false, so an empty value leaves the earlier value in place. "=5" and a piece
                // without '=' (position -1) are also skipped.
                if (intPosition < ary[x].Length - 1 && intPosition > 0)
                {
                    // For "TABLE=12" this takes characters 0 to 4, giving "TABLE".
                    string argName = ary[x].Substring(0, intPosition);
                    // The length is total length minus position minus one. For "TABLE=12" that is
                    // 8 - 5 - 1 = 2, starting at index 6, which gives "12".
                    string argValue = ary[x].Substring(intPosition + 1, ary[x].Length - intPosition - 1);

                    // The string switch is an exact, case-sensitive match. Any key not listed is
                    // silently ignored. "HRef" is matched in this mixed case, so "HREF" would fall
                    // through with no effect.
                    switch (argName)
                    {
                        // The three restaurant keys each fill one property of the Restaurant
                        // holder and nothing else.
                        case "TABLE":
                            this._restaurant.TableNumber = argValue;
                            break;
                        case "GUEST":
                            this._restaurant.GuestNumber = argValue;
                            break;
                        case "TICKET":
                            this._restaurant.TicketNumber = argValue;
                            break;

                        // Most transaction keys from here on are written to both PaymentTransInfo
                        // and ReportTransInfo, so either view reads the same string after parsing.
                        case "DISAMT":
                            this._paymentTransInfo.DiscountAmount = argValue;
                            this._reportTransInfo.DiscountAmount = argValue;
                            break;
                        case "CHGAMT":
                            this._paymentTransInfo.ChargedAmount = argValue;
                            this._reportTransInfo.ChargedAmount = argValue;
                            break;
                        case "SIGNSTATUS":
                            this._paymentTransInfo.SignatureStatus = argValue;
                            this._reportTransInfo.SignatureStatus = argValue;
                            break;
                        case "FPS":
                            this._paymentTransInfo.Fps = argValue;
                            this._reportTransInfo.Fps = argValue;
                            break;
                        case "FPSSIGN":
                            this._paymentTransInfo.FpsSignature = argValue;
                            this._reportTransInfo.FpsSignature = argValue;
                            break;
                        case "FPSRECEIPT":
                            this._paymentTransInfo.FpsReceipt = argValue;
                            this._reportTransInfo.FpsReceipt = argValue;
                            break;
                        // ORIGTIP and EDCTYPE go only to the payment holder; ReportTransInfo has
                        // no such properties.
                        case "ORIGTIP":
                            this._paymentTransInfo.OrigTip = argValue;
                            break;
                        case "EDCTYPE":
                            this._paymentTransInfo.EdcType = argValue;
                            break;
                        case "TOKEN":
                            this._paymentTransInfo.Token = argValue;
                            this._reportTransInfo.Token = argValue;
                            break;
                        case "HRef":
                            this._paymentTransInfo.HRef = argValue;
                            this._reportTransInfo.HRef = argValue;
                            break;
                        // AddlRspData.Unpack parses the value once, and that one AddlRspData is
                        // stored in both transaction holders. A later ADDLRSPDATA piece builds a
                        // fresh one and replaces it in both.
                        case "ADDLRSPDATA":
                            var addlRspData = new AddlRspData();
                            addlRspData.Unpack(argValue);
                            this._paymentTransInfo.AddlRspDataInfo = addlRspData;
                            this._reportTransInfo.AddlRspDataInfo = addlRspData;
                            break;
                        // The signature data, the five print lines, the EWIC fields and the
                        // reversal fields below are payment-only.
                        case "SIGNDATA":
                            this._paymentTransInfo.SignatureData = argValue;
                            break;
                        case "SN":
                            this._paymentTransInfo.Sn = argValue;
                            this._reportTransInfo.Sn = argValue;
                            break;
                        // PRINTLINE1 to PRINTLINE5 are separate keys, one per property. A line
                        // whose key is absent keeps its previous value or stays null.
                        case "PRINTLINE1":
                            this._paymentTransInfo.PrintLine1 = argValue;
                            break;
                        case "PRINTLINE2":
                            this._paymentTransInfo.PrintLine2 = argValue;
                            break;
                        case "PRINTLINE3":
                            this._paymentTransInfo.PrintLine3 = argValue;
                            break;
                        case "PRINTLINE4":
                            this._paymentTransInfo.PrintLine4 = argValue;
                            break;
                        case "PRINTLINE5":
                            this._paymentTransInfo.PrintLine5 = argValue;
                            break;
                        case "SETTLEMENTDATE":
                            this._paymentTransInfo.SettlementDate = argValue;
                            this._reportTransInfo.SettlementDate = argValue;
                            break;
                        case "HOSTECHODATA":
                            this._paymentTransInfo.HostEchoData = argValue;
                            this._reportTransInfo.HostEchoData = argValue;
                            break;
                        case "PINSTATUSNUM":
                            this._paymentTransInfo.PinStatusNum = argValue;
                            this._reportTransInfo.PinStatusNum = argValue;
                            break;
                        // The three EWIC keys are stored as raw strings in PaymentTransInfo; no
                        // parsing into EwicData happens here.
                        case "EWICBENEFITEXPD":
                            this._paymentTransInfo.EwicBenefitExpd = argValue;
                            break;
                        case "EWICBALANCE":
                            this._paymentTransInfo.EwicBalance = argValue;
                            break;
                        case "EWICDETAIL":
                            this._paymentTransInfo.EwicDetail = argValue;
                            break;
                        case "VALCODE":
                            this._paymentTransInfo.ValidationCode = argValue;
                            this._reportTransInfo.ValidationCode = argValue;
                            break;
                        case "USERLANGUAGESTATUS":
                            this._paymentTransInfo.UserLanguageStatus = argValue;
                            this._reportTransInfo.UserLanguageStatus = argValue;
                            break;
                        // REVERSEDAMT and REVERSALSTATUSNUM fill ReverseAmount and ReversalStatus,
                        // whose names differ from the keys.
                        case "REVERSEDAMT":
                            this._paymentTransInfo.ReverseAmount = argValue;
                            break;
                        case "REVERSALSTATUSNUM":
                            this._paymentTransInfo.ReversalStatus = argValue;
                            break;
                        // TOKENSERIALNUMBER goes only to the payment holder, unlike TOKEN, which
                        // goes to both.
                        case "TOKENSERIALNUMBER":
                            this._paymentTransInfo.TokenSerialNum = argValue;
                            break;
                        // GLOBALUID is the last key in the shared payment/report group.
                        case "GLOBALUID":
                            this._paymentTransInfo.GlobalUid = argValue;
                            this._reportTransInfo.GlobalUid = argValue;
                            break;

                        // CARDBIN and NEWCARDBIN fill separate properties, so neither overwrites
                        // the other.
                        case "CARDBIN":
                            this._cardInfo.CardBin = argValue;
                            break;
                        case "NEWCARDBIN":
                            this._cardInfo.NewCardBin = argValue;
                            break;
                        case "PROGRAMTYPE":
                            this._cardInfo.ProgramType = argValue;
                            break;
                        case "HOSTPROGRAMTYPE":
                            this._cardInfo.HostProgramType = argValue;
                            break;

                        // The cardholder name lives only on this class, not in CardInfo or either
                        // transaction holder.
                        case "CARDHOLDER":
                            this._cardHolder = argValue;
                            break;

                        // Each device key is written twice, to DeviceInfo and to this class's
                        // matching field, so both read the same value after parsing.
                        case "APPNAME":
                            this._deviceInfo.AppName = argValue;
                            this._appName = argValue;
                            break;
                        case "APPVERSION":
                            this._deviceInfo.AppVersion = argValue;
                            this._appVersion = argValue;
                            break;
                        case "WIFIMAC":
                            this._deviceInfo.WifiMac = argValue;
                            this._wifiMac = argValue;
                            break;

                        // The multi-merchant id and name are stored independently; either can
                        // arrive without the other.
                        case "MM_ID":
                            this._multiMerchant.Id = argValue;
                            break;
                        case "MM_NAME":
                            this._multiMerchant.Name = argValue;
                            break;

                        // The EMV keys from TC to CVM, plus ARQC and PANSEQNUM, go to both tags.
                        // That is thirteen keys, matching the thirteen properties of ReportEmvTag.
                        case "TC":
                            this._paymentEmvTag.Tc = argValue;
                            this._reportEmvTag.Tc = argValue;
                            break;
                        case "TVR":
                            this._paymentEmvTag.Tvr = argValue;
                            this._reportEmvTag.Tvr = argValue;
                            break;
                        case "AID":
                            this._paymentEmvTag.Aid = argValue;
                            this._reportEmvTag.Aid = argValue;
                            break;
                        case "TSI":
                            this._paymentEmvTag.Tsi = argValue;
                            this._reportEmvTag.Tsi = argValue;
                            break;
                        case "ATC":
                            this._paymentEmvTag.Atc = argValue;
                            this._reportEmvTag.Atc = argValue;
                            break;
                        case "APPLAB":
                            this._paymentEmvTag.AppLabel = argValue;
                            this._reportEmvTag.AppLabel = argValue;
                            break;
                        case "APPPN":
                            this._paymentEmvTag.AppPreferName = argValue;
                            this._reportEmvTag.AppPreferName = argValue;
                            break;
                        case "IAD":
                            this._paymentEmvTag.Iad = argValue;
                            this._reportEmvTag.Iad = argValue;
                            break;
                        case "ARC":
                            this._paymentEmvTag.Arc = argValue;
                            this._reportEmvTag.Arc = argValue;
                            break;
                        case "CID":
                            this._paymentEmvTag.Cid = argValue;
                            this._reportEmvTag.Cid = argValue;
                            break;
                        // CVM is the only key written to three places: both EMV tags and this
                        // class's own Cvm field.
                        case "CVM":
                            this._paymentEmvTag.Cvm = argValue;
                            this._reportEmvTag.Cvm = argValue;
                            this._cvm = argValue;
                            break;
                        // TXNRESULT, TXNPATH and ISSUERSCRIPTRESULTS are kept only on this class,
                        // not in any EMV tag.
                        case "TXNRESULT":
                            this._txnResult = argValue;
                            break;
                        case "TXNPATH":
                            this._txnPath = argValue;
                            break;
                        case "ISSUERSCRIPTRESULTS":
                            this._issuerScriptResults = argValue;
                            break;

                        // ARQC is duplicated into ReportEmvTag, unlike AC, which follows it.
                        case "ARQC":
                            this._paymentEmvTag.Arqc = argValue;
                            this._reportEmvTag.Arqc = argValue;
                            break;
                        // AC through AUC are payment-only. ReportEmvTag has no properties for
                        // them, so report consumers never see these values.
                        case "AC":
                            this._paymentEmvTag.Ac = argValue;
                            break;
                        case "AIP":
                            this._paymentEmvTag.Aip = argValue;
                            break;
                        case "AVN":
                            this._paymentEmvTag.Avn = argValue;
                            break;
                        case "IAUTHD":
                            this._paymentEmvTag.IssuerAuthData = argValue;
                            break;
                        case "CDOL2":
                            this._paymentEmvTag.Cdol2 = argValue;
                            break;
                        case "HRED":
                            this._paymentEmvTag.Hred = argValue;
                            break;
                        case "TACDEFAULT":
                            this._paymentEmvTag.TacDefault = argValue;
                            break;
                        case "TACDENIAL":
                            this._paymentEmvTag.TacDenial = argValue;
                            break;
                        case "TACONLINE":
                            this._paymentEmvTag.TacOnline = argValue;
                            break;
                        case "IACDEFAULT":
                            this._paymentEmvTag.IacDefault = argValue;
                            break;
                        case "IACDENIAL":
                            this._paymentEmvTag.IacDenial = argValue;
                            break;
                        case "IACONLINE":
                            this._paymentEmvTag.IacOnline = argValue;
                            break;
                        case "AUC":
                            this._paymentEmvTag.Auc = argValue;
                            break;
                        // PANSEQNUM is the last EMV key and, like the first eleven, is copied into
                        // both tags.
                        case "PANSEQNUM":
                            this._paymentEmvTag.PanSequenceNumber = argValue;
                            this._reportEmvTag.PanSequenceNumber = argValue;
                            break;

                        // The eleven fleet keys each fill one FleetCard property; the values are
                        // kept as raw strings with no parsing.
                        case "ODOMETER":
                            this._fleetCard.Odometer = argValue;
                            break;
                        case "VEHICLENO":
                            this._fleetCard.VehicleNumber = argValue;
                            break;
                        case "JOBNO":
                            this._fleetCard.JobNumber = argValue;
                            break;
                        case "DRIVERID":
                            this._fleetCard.DriverId = argValue;
                            break;
                        case "EMPLOYEENO":
                            this._fleetCard.EmployeeNumber = argValue;
                            break;
                        case "LICENSENO":
                            this._fleetCard.LicenseNumber = argValue;
                            break;
                        case "JOBID":
                            this._fleetCard.JobId = argValue;
                            break;
                        case "DEPARTMENTNO":
                            this._fleetCard.DepartmentNumber = argValue;
                            break;
                        case "CUSTOMERDATA":
                            this._fleetCard.CustomerData = argValue;
                            break;
                        case "USERID":
                            this._fleetCard.UserId = argValue;
                            break;
                        case "VEHICLEID":
                            this._fleetCard.VehicleId = argValue;
                            break;

                        // The four failure counters go through their properties. They are stored
                        // as strings without numeric checks, so non-numeric text is kept as it
                        // arrived.
                        case "FAILEDTRANSNO":
                            this.FailedTransNO = argValue;
                            break;
                        case "FAILEDCOUNT":
                            this.FailedCount = argValue;
                            break;
                        case "SAFFAILEDCOUNT":
                            this.SafFailedCount = argValue;
                            break;
                        // SAFFAILEDTOTAL is the last key handled; any other key reaching the
                        // switch is dropped with no error.
                        case "SAFFAILEDTOTAL":
                            this.SafFailedTotal = argValue;
                            break;
                    }
                }
            }
        }
        #endregion
    } // End of Class AdditionalInfoRspSplit
}
