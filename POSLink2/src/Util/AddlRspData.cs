/*
 * Holds 25 additional response values and fills them from one string split on Common.RS, while the
 * other response classes split on Common.US. Unpack assigns a field only when the split produced
 * an entry at its position, so a short response sets the leading fields and leaves the rest as
 * they were. The public properties expose each value for reading or overwriting.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    /// <summary>
    /// The GUID fixes the COM class identity, and AutoDual builds the COM interface from the public
    /// properties as declared.
    /// </summary>
    [ComVisible(true)]
    [Guid("14BF854F-64D0-440F-B4A2-8E5E24DAA9BE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AddlRspData
    {
        private string _aci;
        private string _transId;
        private string _cardLevelResult;
        private string _sourceReasonCode;
        private string _bankNetData;
        private string _posEntryModeChg;
        private string _tranEditErrCode;
        private string _discProcCode;
        private string _discPosEntry;
        private string _discRespCode;
        private string _posData;
        private string _discTransQualifier;
        private string _discNrid;
        private string _trnmsnDateTime;
        private string _origStan;
        private string _cvvErrorCode;
        private string _xCodeResp;
        private string _authorizingNetworkId;
        private string _termEntryCapablt;
        private string _posEntryMode;
        private string _servCode;
        private string _spendQInd;
        private string _wltId;
        private string _localDateTime;
        private string _emvTags;
        /// <summary>
        /// Fields start null and stay null unless Unpack finds their position.
        /// </summary>
        public AddlRspData() { }
        /// <summary>
        /// Uses count guards instead of padding the array, so it never indexes past the split
        /// result. Example: "A" + RS + "B" gives two entries, _aci becomes "A" and _transId "B",
        /// and the other 23 fields keep their earlier values, so a second call with a shorter
        /// string leaves later fields from the first call.
        /// </summary>
        internal void Unpack(string response)
        {
            // A null response fails here; any non-null string, even an empty one, splits into at
            // least one entry, so _aci is always assigned.
            string[] addlRspResult = response.Split(Common.RS);
            // Each guard below compares this count against the index it reads.
            int count = addlRspResult.Length;
            if (count > 0)
            {
                _aci = addlRspResult[0];
            }
            // Position n needs n + 1 entries, so each guard uses count greater than the index.
            if (count > 1)
            {
                _transId = addlRspResult[1];
            }
            if (count > 2)
            {
                _cardLevelResult = addlRspResult[2];
            }
            if (count > 3)
            {
                _sourceReasonCode = addlRspResult[3];
            }
            if (count > 4)
            {
                _bankNetData = addlRspResult[4];
            }
            if (count > 5)
            {
                _posEntryModeChg = addlRspResult[5];
            }
            if (count > 6)
            {
                _tranEditErrCode = addlRspResult[6];
            }
            if (count > 7)
            {
                _discProcCode = addlRspResult[7];
            }
            if (count > 8)
            {
                _discPosEntry = addlRspResult[8];
            }
            if (count > 9)
            {
                _discRespCode = addlRspResult[9];
            }
            if (count > 10)
            {
                _posData = addlRspResult[10];
            }
            if (count > 11)
            {
                _discTransQualifier = addlRspResult[11];
            }
            if (count > 12)
            {
                _discNrid = addlRspResult[12];
            }
            if (count > 13)
            {
                _trnmsnDateTime = addlRspResult[13];
            }
            if (count > 14)
            {
                _origStan = addlRspResult[14];
            }
            if (count > 15)
            {
                _cvvErrorCode = addlRspResult[15];
            }
            if (count > 16)
            {
                _xCodeResp = addlRspResult[16];
            }
            if (count > 17)
            {
                _authorizingNetworkId = addlRspResult[17];
            }
            if (count > 18)
            {
                _termEntryCapablt = addlRspResult[18];
            }
            if (count > 19)
            {
                _posEntryMode = addlRspResult[19];
            }
            if (count > 20)
            {
                _servCode = addlRspResult[20];
            }
            if (count > 21)
            {
                _spendQInd = addlRspResult[21];
            }
            if (count > 22)
            {
                _wltId = addlRspResult[22];
            }
            if (count > 23)
            {
                _localDateTime = addlRspResult[23];
            }
            // Position 24 is read only when the split yields at least 25 entries; anything after
            // it is ignored.
            if (count > 24)
            {
                _emvTags = addlRspResult[24];
            }
        }

        /// <summary>
        /// Setters replace single values after Unpack; Unpack assigns the fields directly.
        /// </summary>
        public string Aci
        {
            get { return _aci; }
            set { _aci = value; }
        }
        public string TransId
        {
            get { return _transId; }
            set { _transId = value; }
        }
        public string CardLevelResult
        {
            get { return _cardLevelResult; }
            set { _cardLevelResult = value; }
        }
        public string SourceReasonCode
        {
            get { return _sourceReasonCode; }
            set { _sourceReasonCode = value; }
        }
        public string BankNetData
        {
            get { return _bankNetData; }
            set { _bankNetData = value; }
        }
        public string PosEntryModeChg
        {
            get { return _posEntryModeChg; }
            set { _posEntryModeChg = value; }
        }
        public string TranEditErrCode
        {
            get { return _tranEditErrCode; }
            set { _tranEditErrCode = value; }
        }
        public string DiscProcCode
        {
            get { return _discProcCode; }
            set { _discProcCode = value; }
        }
        public string DiscPosEntry
        {
            get { return _discPosEntry; }
            set { _discPosEntry = value; }
        }
        public string DiscRespCode
        {
            get { return _discRespCode; }
            set { _discRespCode = value; }
        }
        public string PosData
        {
            get { return _posData; }
            set { _posData = value; }
        }
        public string DiscTransQualifier
        {
            get { return _discTransQualifier; }
            set { _discTransQualifier = value; }
        }
        public string DiscNrid
        {
            get { return _discNrid; }
            set { _discNrid = value; }
        }
        public string TrnmsnDateTime
        {
            get { return _trnmsnDateTime; }
            set { _trnmsnDateTime = value; }
        }
        public string OrigStan
        {
            get { return _origStan; }
            set { _origStan = value; }
        }
        public string CvvErrorCode
        {
            get { return _cvvErrorCode; }
            set { _cvvErrorCode = value; }
        }
        public string XCodeResp
        {
            get { return _xCodeResp; }
            set { _xCodeResp = value; }
        }
        public string AuthorizingNetworkId
        {
            get { return _authorizingNetworkId; }
            set { _authorizingNetworkId = value; }
        }
        public string TermEntryCapablt
        {
            get { return _termEntryCapablt; }
            set { _termEntryCapablt = value; }
        }
        public string PosEntryMode
        {
            get { return _posEntryMode; }
            set { _posEntryMode = value; }
        }
        public string ServCode
        {
            get { return _servCode; }
            set { _servCode = value; }
        }
        public string SpendQInd
        {
            get { return _spendQInd; }
            set { _spendQInd = value; }
        }
        public string WltId
        {
            get { return _wltId; }
            set { _wltId = value; }
        }
        public string LocalDateTime
        {
            get { return _localDateTime; }
            set { _localDateTime = value; }
        }
        /// <summary>
        /// Matches position 24, the last one Unpack reads.
        /// </summary>
        public string EmvTags
        {
            get { return _emvTags; }
            set { _emvTags = value; }
        }
    }
}
