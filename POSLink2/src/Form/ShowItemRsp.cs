/*
 * COM-visible show-item result with no fields of its own; UnPack keeps only the response code and
 * message from slots 2 and 3 of a field-separated reply.
 */
namespace POSLink2.Form
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("CBC7CA39-4454-4D85-BB60-830393CD075D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ShowItemRsp : Response
    {
        public ShowItemRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string content = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // Fewer than 5 characters: false, nothing assigned.
            if (content.Length < 5)
            {
                return false;
            }
            content = content.Substring(3, content.Length - 5);

            string[] tmp = content.Split((char)28);

            tmp = Common.FillStringArray(tmp);

            this._responseCode = tmp[2];
            this._responseMessage = tmp[3];

            return true;
        }

        /// <summary>
        /// JSON replies are not parsed and always give false.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
