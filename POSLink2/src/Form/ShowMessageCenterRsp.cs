/*
 * COM-visible message-center result; UnPack sets response code, message and PinpadType from slots
 * 2 to 4 of a field-separated reply, and JSON unpacking gives false.
 */
namespace POSLink2.Form
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("D3DA4818-029F-469B-B344-B29DEFDACDDF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ShowMessageCenterRsp : Response
    {
        private string _pinpadType;

        public string PinpadType
        {
            get
            {
                return this._pinpadType;
            }

            set
            {
                this._pinpadType = value;
            }
        }

        /// <summary>
        /// PinpadType starts as an empty string, so it reads empty rather than null when UnPack is
        /// never run or rejects a short frame.
        /// </summary>
        public ShowMessageCenterRsp()
        {
            this._pinpadType = "";
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (content.Length < 5)
            {
                return false;
            }
            // Trims 3 leading and 2 trailing characters before splitting.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._pinpadType = tmp[4];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
