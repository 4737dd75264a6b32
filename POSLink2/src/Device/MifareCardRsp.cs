/*
 * COM-visible Mifare card result; UnPack reads the response code, message and block value from a
 * field-separated reply, and JSON unpacking is not supported.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("F0D5F3B2-09E6-476C-8C66-1886C6FD3BBA")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class MifareCardRsp : Response
    {
        private string _blockValue;

        public string BlockValue
        {
            get
            {
                return this._blockValue;
            }

            set
            {
                this._blockValue = value;
            }
        }

        public MifareCardRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Replies under 5 characters are refused and leave the block value unset.
            if (content.Length < 5)
            {
                return false;
            }
            // Removes 3 leading and 2 trailing characters before splitting.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            // Slots 2, 3 and 4 hold code, message and block value; slots 0 and 1 are ignored.
            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._blockValue = tmp[4];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
