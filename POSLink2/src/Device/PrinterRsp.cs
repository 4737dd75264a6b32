/*
 * COM-visible print result carrying only the inherited response code and message, read by UnPack
 * from a field-separated reply; JSON unpacking is unsupported.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("7FB1820E-26E7-46E7-B3CD-B9C02E498D9C")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class PrinterRsp : Response
    {
        public PrinterRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Under 5 characters returns false with code and message unset.
            if (content.Length < 5)
            {
                return false;
            }
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            // Slots 2 and 3 are the only ones read.
            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];

            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
