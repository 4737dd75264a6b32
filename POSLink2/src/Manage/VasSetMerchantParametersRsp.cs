/*
 * Reads the terminal's reply to a VAS merchant-parameter request, keeping only the response code
 * and message found at fixed positions in 0x1C-delimited text.
 */
using System;
using System.Text;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of VasSetMerchantParameters command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("145C0830-58D8-4405-865D-1E221F24C7DD")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class VasSetMerchantParametersRsp : Response
    {
        public VasSetMerchantParametersRsp()
        {

        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // Decoding as ISO-8859-1 makes string length equal to byte length for the check below.
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // A 12-byte buffer gives Substring(3, 7), which holds characters 3 through 9.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            // Index 2 is the code and index 3 the message; the array from Common.FillStringArray
            // needs at least four entries.
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            return true;
        }

        /// <summary>
        /// No JSON parsing exists for this reply, so false is always returned.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
