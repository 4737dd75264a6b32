/*
 * COM-visible text-box result; UnPack decodes the reply as ISO-8859-1, trims its frame and spreads
 * slots 2 to 7 across the response code, message, button number, sign status, signature data and
 * text, while JSON unpacking reports false.
 */
namespace POSLink2.Form
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("085A76C8-D29B-44E2-A17B-4014870ED404")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ShowTextBoxRsp : Response
    {
        private string _buttonNumber;

        private string _signStatus;

        private string _signatureData;

        private string _text;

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

        public string SignStatus
        {
            get
            {
                return this._signStatus;
            }

            set
            {
                this._signStatus = value;
            }
        }

        public string SignatureData
        {
            get
            {
                return this._signatureData;
            }

            set
            {
                this._signatureData = value;
            }
        }

        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                this._text = value;
            }
        }

        public ShowTextBoxRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 keeps one character per byte, so index-based trimming lines up with the
            // raw bytes.
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Under 5 characters, no field is set and false is returned.
            if (content.Length < 5)
            {
                return false;
            }
            // Drops 3 leading and 2 trailing characters; a 20-character reply leaves indexes 3 to
            // 17.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            // Slots 0 and 1 are skipped; the four text-box values sit in slots 4 through 7 in the
            // order assigned below.
            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._buttonNumber = tmp[4];
            this._signStatus = tmp[5];
            this._signatureData = tmp[6];
            this._text = tmp[7];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
