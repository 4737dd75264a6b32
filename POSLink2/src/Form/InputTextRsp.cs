/*
 * COM-visible text-input result; UnPack decodes the reply as ISO-8859-1, trims its frame
 * characters and takes code, message and the Text value from field-separated slots, while JSON is
 * not handled.
 */
namespace POSLink2.Form
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("4609A17B-3633-41D1-8E6E-6680A10DF0BE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class InputTextRsp : Response
    {
        private string _text;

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

        public InputTextRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Fewer than 5 characters means no parse and a false result.
            if (content.Length < 5)
            {
                return false;
            }
            // Of a 9-character reply only indexes 3 to 6 survive the trim.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._text = tmp[4];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
