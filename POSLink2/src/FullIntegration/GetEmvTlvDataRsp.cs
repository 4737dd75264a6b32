/*
 * Holds EMV TLV data read back from the terminal. It is parsed from a field-separated frame in
 * which the response code and message sit at positions 2 and 3 and the TLV data at position 4.
 */
using System.Runtime.InteropServices;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("49F00F58-3F19-44DE-88C4-EEDC8BA70989")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetEmvTlvDataRsp : Response
    {
        #region fields

        private string _emvTlvData;

        #endregion

        #region public methods

        public GetEmvTlvDataRsp()
        {

        }

        #endregion


        #region properties

        public string EmvTlvData
        {
            get { return _emvTlvData; }
            set { _emvTlvData = value; }
        }

        #endregion

        #region private methods

        internal bool UnPack(byte[] buffer)
        {
            string stringBuffer = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // Shorter frames cannot hold the three leading and two trailing characters stripped
            // next, so parsing stops with false.
            if (stringBuffer.Length < 5)
            {
                return false;
            }

            stringBuffer = stringBuffer.Substring(3, stringBuffer.Length - 5);

            string[] Buffer = Common.FillStringArray(stringBuffer.Split(Common.FS));

            _responseCode = Buffer[2];
            _responseMessage = Buffer[3];

            _emvTlvData = Buffer[4];

            return true;
        }

        /// <summary>
        /// JSON replies are not handled, so this returns false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }

        #endregion
    }
}
