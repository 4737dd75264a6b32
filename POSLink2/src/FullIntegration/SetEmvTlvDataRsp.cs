/*
 * Holds the tag list the terminal returns after TLV data is set. It is read from position 4 of the
 * field-separated frame, after the response code and message at positions 2 and 3.
 */
using System.Runtime.InteropServices;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("7DA46850-A99E-44DE-B751-15B1E65BC5A4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SetEmvTlvDataRsp : Response
    {
        #region fields

        private string _tagList;

        #endregion

        #region public methods

        public SetEmvTlvDataRsp()
        {

        }

        #endregion


        #region properties

        public string TagList
        {
            get { return _tagList; }
            set { _tagList = value; }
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

            // Strips three leading and two trailing characters; the length check above keeps the
            // substring length from going negative.
            stringBuffer = stringBuffer.Substring(3, stringBuffer.Length - 5);

            string[] Buffer = Common.FillStringArray(stringBuffer.Split(Common.FS));

            _responseCode = Buffer[2];
            _responseMessage = Buffer[3];

            _tagList = Buffer[4];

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
