/*
 * COM-visible dialog-form result; UnPack takes the response code, message and LabelSelected from
 * slots 2, 3 and 4 of a reply split on field separators, and JSON unpacking reports false.
 */
namespace POSLink2.Form
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("1F952F12-04B6-4384-8134-DA9067B0B0F2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ShowDialogFormRsp : Response
    {
        private string _labelSelected;

        public string LabelSelected
        {
            get
            {
                return this._labelSelected;
            }

            set
            {
                this._labelSelected = value;
            }
        }

        public ShowDialogFormRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Replies under 5 characters are rejected before any field is set.
            if (content.Length < 5)
            {
                return false;
            }
            // Drops the first 3 and last 2 characters; exactly 5 characters leave an empty body
            // that splits into one empty slot.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._labelSelected = tmp[4];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
