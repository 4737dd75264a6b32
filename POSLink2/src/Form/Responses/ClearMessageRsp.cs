/*
 * Parses a clear-message reply. The bytes are decoded as ISO-8859-1, three leading and two
 * trailing characters are trimmed, the rest is split on Common.FS, and the third and fourth values
 * are kept as the response code and message.
 */
namespace POSLink2.Form.Responses
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("63B168AF-A8F6-4095-AD0A-4A8529F95BA0"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ClearMessageRsp : Response
    {
        public ClearMessageRsp()
        {

        }

        internal bool UnPack(byte[] buffer)
        {
            string ret = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // A reply of 5 characters leaves an empty string after trimming; under 5 returns false
            // and leaves the fields unchanged.
            if (ret.Length < 5) return false;

            ret = ret.Substring(3, ret.Length - 5);
            string[] arr = ret.Split(Common.FS[0]);
            arr = Common.FillStringArray(arr);
            _responseCode = arr[2];
            _responseMessage = arr[3];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
