/*
 * Parses a delete-image reply frame and keeps only the response code and message from split
 * positions 2 and 3. UnPackJson does no parsing and returns false.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary> Delete Image </summary>
    [ComVisible(true)]
    [Guid("6F1E78B5-E2EC-498F-80A4-E33E5FB099F7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DeleteImageRsp : Response
    {
        /// <summary></summary>
        public DeleteImageRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Below five characters nothing would remain after removing three leading and two
            // trailing characters, so the frame is refused.
            if (str.Length < 5) return false;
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
