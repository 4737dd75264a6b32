/*
 * COM-visible camera scan result filled by UnPack from a field-separated reply; the JSON path is
 * not handled and always reports false.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("66ADA7C6-0B6B-4B0C-BECA-1B6F55CB092A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CameraScanRsp : Response
    {
        private string _barcodeData;

        private string _barcodeType;

        public string BarcodeData
        {
            get
            {
                return this._barcodeData;
            }

            set
            {
                this._barcodeData = value;
            }
        }

        public string BarcodeType
        {
            get
            {
                return this._barcodeType;
            }

            set
            {
                this._barcodeType = value;
            }
        }

        public CameraScanRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            // Byte and character positions match under ISO-8859-1.
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Anything under 5 characters is rejected with all fields left unset.
            if (content.Length < 5)
            {
                return false;
            }
            // Keeps the middle after dropping 3 leading and 2 trailing characters: a 12-character
            // reply yields indexes 3 to 9.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            // Slots 0 and 1 are not read; 2 and 3 become code and message, 4 and 5 the barcode
            // data and type.
            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._barcodeData = tmp[4];
            this._barcodeType = tmp[5];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
