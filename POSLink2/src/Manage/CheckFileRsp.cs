/*
 * Parses a check-file reply frame into the inherited response code and message plus a checksum
 * string. UnPack decodes the bytes, trims the framing, splits on the FS character (0x1C) and reads
 * fields by fixed position; UnPackJson does no parsing and returns false.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary> Check File </summary>
    [ComVisible(true)]
    [Guid("6AC9D9A5-9503-4EA7-B405-50512C93C053")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CheckFileRsp : Response
    {
        /// <summary>
        /// Check Sum
        /// </summary>
        public string CheckSum
        {
            get { return _checkSum; }
            set { _checkSum = value; }
        }

        private string _checkSum;
        /// <summary></summary>
        public CheckFileRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to exactly one character, so character positions match
            // byte positions.
            string str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (str.Length < 5) return false;
            // Drops the first three and last two characters, so a 20-character frame keeps
            // characters 3 through 17.
            str = str.Substring(3, str.Length - 5);
            string[] strArry = str.Split(new[] { '\u001C' });
            strArry = Common.FillStringArray(strArry);
            _responseCode = strArry[2];
            _responseMessage = strArry[3];
            // Position 4 holds the checksum, kept as text without any check.
            _checkSum = strArry[4];
            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
