/*
 * Reads the terminal's reply to a store-and-forward parameter update, keeping only the response
 * code and message from the 0x1C-delimited fields.
 */
using System;
using System.Text;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of SetSafParameters command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("B5F91AB4-69DA-48CC-BFDC-A7130C659892")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class SetSafParametersRsp : Response
    {
        public SetSafParametersRsp()
        {

        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 gives one character per byte, so the offsets below equal byte offsets.
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // Skips three leading characters and drops the final two; exactly 5 bytes yields an
            // empty string.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            // Fields at indexes 0 and 1 are skipped.
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            return true;
        }

        /// <summary>
        /// No JSON parsing is done for this reply, so false is always returned.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
