/*
 * COM-visible card-insert result; UnPack splits a reply frame on field separators into response
 * code, message and insert status, while JSON unpacking is unsupported.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("570BB198-FDE1-4961-B5B1-582589EC2DF5")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CardInsertDetectionRsp : Response
    {
        private string _cardInsertStatus;

        public string CardInsertStatus
        {
            get
            {
                return this._cardInsertStatus;
            }

            set
            {
                this._cardInsertStatus = value;
            }
        }

        public CardInsertDetectionRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 decodes one byte per character.
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Frames under 5 characters return false and change nothing.
            if (content.Length < 5)
            {
                return false;
            }
            // A 5-character reply leaves an empty string, which splits into a single empty slot.
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            // Slots 0 and 1 are skipped; the status comes from slot 4.
            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];
            this._cardInsertStatus = tmp[4];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
