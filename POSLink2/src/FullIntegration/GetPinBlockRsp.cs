/*
 * Carries the PIN block, KSN and pinpad type returned by the terminal. UnPack fills them from
 * positions 4 to 6 of the field-separated frame, after the shared response code and message at
 * positions 2 and 3.
 */
using System.Runtime.InteropServices;

namespace POSLink2.FullIntegration
{
    [ComVisible(true), Guid("5C20D6AE-1535-406C-8AB3-7F064ADEF0F1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetPinBlockRsp : Response
    {
        #region fields

        private string _pinBlock;
        private string _ksn;
        private string _pinpadType;

        #endregion

        #region public methods

        public GetPinBlockRsp()
        {
            // Starts as empty rather than null, so reading PinpadType before UnPack gives an empty
            // string; the other fields stay null until they are parsed.
            _pinpadType = "";
        }

        #endregion


        #region properties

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

        public string PinpadType
        {
            get { return _pinpadType; }
            set { _pinpadType = value; }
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

            // Removes three characters at the front and two at the end before splitting on
            // Common.FS.
            stringBuffer = stringBuffer.Substring(3, stringBuffer.Length - 5);

            string[] Buffer = Common.FillStringArray(stringBuffer.Split(Common.FS));

            _responseCode = Buffer[2];
            _responseMessage = Buffer[3];

            _pinBlock = Buffer[4];

            _ksn = Buffer[5];

            _pinpadType = Buffer[6];

            return true;
        }

        /// <summary>
        /// There is no JSON parsing for this reply, so this returns false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }

        #endregion
    }
}
