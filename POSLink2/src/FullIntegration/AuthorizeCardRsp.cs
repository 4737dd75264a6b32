/*
 * Holds the fields a terminal returns for a card authorization and fills them from a raw response
 * frame. UnPack decodes the bytes as ISO-8859-1, trims the ends of the frame, splits the rest on
 * Common.FS and copies fixed positions into fields. One position is passed through
 * AdditionalInfoRspSplit to extract the CVM value. The JSON path is not supported and reports
 * failure.
 */
using System.Runtime.InteropServices;

using POSLink2.Util;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("A7C478EB-B7E7-457D-90BA-4D59CBC7852B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthorizeCardRsp : Response
    {
        #region fields

        private string _authorizationResult;
        private string _signatureFlag;
        private string _pinBypassStatus;
        private string _pinBlock;
        private string _ksn;
        private string _emvTlvData;
        private string _cvm;
        private string _pinpadType;

        #endregion

        #region public methods

        public AuthorizeCardRsp()
        {

        }

        #endregion


        #region properties

        public string AuthorizationResult
        {
            get { return _authorizationResult; }
            set { _authorizationResult = value; }
        }

        public string SignatureFlag
        {
            get { return _signatureFlag; }
            set { _signatureFlag = value; }

        }

        public string PinBypassStatus
        {
            get { return _pinBypassStatus; }
            set { _pinBypassStatus = value; }
        }

        public string PinBlock
        {
            get { return _pinBlock; }
            set { _pinBlock = value; }
        }

        public string Ksn
        {
            get { return _ksn; }
            set { _ksn = value; }
        }

        public string EmvTlvData
        {
            get { return _emvTlvData; }
            set { _emvTlvData = value; }
        }

        public string Cvm
        {
            get { return _cvm; }
            set { _cvm = value; }
        }

        public string PinpadType
        {
            get { return _pinpadType; }
            set { _pinpadType = value; }
        }

        #endregion

        #region private methods

        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one character, so character positions below
            // match byte positions in the frame.
            string stringBuffer = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);


            // Frames under five characters are rejected before trimming, because the substring
            // below removes five characters in total.
            if (stringBuffer.Length < 5)
            {
                return false;
            }

            // Drops the first three and last two characters; a 20-character frame keeps the 15
            // characters at positions 3 through 17.
            stringBuffer = stringBuffer.Substring(3, stringBuffer.Length - 5);

            string[] Buffer = Common.FillStringArray(stringBuffer.Split(Common.FS));

            // Positions 0 and 1 are skipped. Each later field is read at a fixed position, so
            // reordering these lines breaks the mapping.
            _responseCode = Buffer[2];
            _responseMessage = Buffer[3];

            _authorizationResult = Buffer[4];

            _signatureFlag = Buffer[5];

            _pinBypassStatus = Buffer[6];

            _pinBlock = Buffer[7];

            _ksn = Buffer[8];

            _emvTlvData = Buffer[9];

            // Position 10 is a sub-structured field, and only its CVM part is kept here.
            var splitData = new AdditionalInfoRspSplit();
            splitData.Unpack(Buffer[10]);
            _cvm = splitData.Cvm;

            _pinpadType = Buffer[11];

            return true;
        }

        /// <summary>
        /// JSON responses are not parsed for this message, so callers get false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }

        #endregion
    }
}
