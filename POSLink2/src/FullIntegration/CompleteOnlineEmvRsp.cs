/*
 * Parses the terminal's reply to completing an online EMV transaction into an authorization
 * result, EMV TLV data and issuer script results. UnPack uses the same frame handling as the other
 * responses here: it decodes as ISO-8859-1, trims three leading and two trailing characters,
 * splits on Common.FS and then reads fixed positions.
 */
using System.Runtime.InteropServices;

using POSLink2.Util;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("B6C769EB-C330-4B92-9CA7-6BCCDCB223F9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CompleteOnlineEmvRsp : Response
    {
        #region fields

        private string _authorizationResult;
        private string _emvTlvData;
        private string _issuerScriptResults;

        #endregion

        #region public methods

        public CompleteOnlineEmvRsp()
        {

        }

        #endregion


        #region properties

        public string AuthorizationResult
        {
            get { return _authorizationResult; }
            set { _authorizationResult = value; }
        }

        public string EmvTlvData
        {
            get { return _emvTlvData; }
            set { _emvTlvData = value; }
        }

        public string IssuerScriptResults
        {
            get { return _issuerScriptResults; }
            set { _issuerScriptResults = value; }
        }

        #endregion

        #region private methods

        internal bool UnPack(byte[] buffer)
        {
            string stringBuffer = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);


            if (stringBuffer.Length < 5)
            {
                return false;
            }

            // After the five-character minimum above, the length argument is never negative; a
            // five-character frame leaves an empty string.
            stringBuffer = stringBuffer.Substring(3, stringBuffer.Length - 5);

            string[] Buffer = Common.FillStringArray(stringBuffer.Split(Common.FS));

            _responseCode = Buffer[2];
            _responseMessage = Buffer[3];

            _authorizationResult = Buffer[4];

            _emvTlvData = Buffer[5];

            // Position 6 carries combined additional data. AdditionalInfoRspSplit parses it, and
            // only the issuer script results are stored.
            var splitData = new AdditionalInfoRspSplit();
            splitData.Unpack(Buffer[6]);
            _issuerScriptResults = splitData.IssuerScriptResults;

            return true;
        }

        /// <summary>
        /// JSON is not supported, so this always reports failure.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }

        #endregion
    }
}
