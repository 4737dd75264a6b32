/*
 * COM-visible dialog result; UnPack reads the response code, message and ButtonNumber from a
 * field-separated reply, and the JSON path returns false.
 */
namespace POSLink2.Form
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("51D2E0A4-DC34-4A78-A8F0-2ED52601DDE4")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ShowDialogRsp : Response
    {
        private string _buttonNumber;

        public string ButtonNumber
        {
            get
            {
                return this._buttonNumber;
            }

            set
            {
                this._buttonNumber = value;
            }
        }

        public ShowDialogRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (content.Length < 5)
            {
                return false;
            }
            // The body between 3 leading and 2 trailing characters is what gets split on
            // separators (28).
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            // Slots 0 and 1 are not used; ButtonNumber comes from slot 4.
            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._buttonNumber = tmp[4];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
