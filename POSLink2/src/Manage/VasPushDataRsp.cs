/*
 * Parses the terminal's reply to a VAS push-data request into just a response code and message
 * taken from the 0x1C-separated fields.
 */
using POSLink2.Util;
using System;
using System.Text;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of VasPushData command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("D4D84305-36BD-481F-80A9-04163F7ED382")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class VasPushDataRsp : Response
    {
        public VasPushDataRsp()
        {
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 decoding keeps one character per byte, so offsets match the raw buffer.
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // Drops the first three and last two characters; a 5-byte buffer leaves nothing to
            // split.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            // Fields before index 2 are skipped.
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            return true;
        }

        /// <summary>
        /// This reply has no JSON form here; false is returned regardless of the buffer.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
