/*
 * Parses a do-signature reply frame and stores only the inherited response code and message.
 * UnPack decodes, trims, splits on FS and reads positions 2 and 3; UnPackJson always returns
 * false.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary> Do Signature </summary>
    [ComVisible(true)]
    [Guid("FADAE4DE-B2FF-49CF-88C5-D8DFD2EC2863")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DoSignatureRsp : Response
    {
        /// <summary></summary>
        public DoSignatureRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (str.Length < 5) return false;
            // Substring(3, Length - 5) removes the first three and last two characters, so a
            // 10-character frame leaves 5.
            str = str.Substring(3, str.Length - 5);
            string[] strArry = str.Split(new[] { '\u001C' });
            strArry = Common.FillStringArray(strArry);
            _responseCode = strArry[2];
            _responseMessage = strArry[3];
            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
