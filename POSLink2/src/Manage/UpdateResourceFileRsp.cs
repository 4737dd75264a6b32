/*
 * Reads the reply to a resource-file update in two possible forms: 0x1C-delimited text through
 * UnPack or JSON through UnPackJson. Both paths keep only the response code and message.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of UpdateResourceFile command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5B725C5A-24C4-48B9-BB9E-AA86A3208878")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [DataContract]
    public class UpdateResourceFileRsp : Response
    {
        public UpdateResourceFileRsp()
        {

        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // One character per byte under ISO-8859-1, so the length check counts bytes.
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // Strips three leading and two trailing characters; a 5-byte buffer leaves an empty
            // string.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            // Indexes 2 and 3 hold the code and message.
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            return true;
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal override bool UnPackJson(byte[] buffer)
        {
            try
            {
                string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
                // Response.UnPackSingleJson builds a separate UpdateResourceFileRsp from the text,
                // and its code and message are copied into this instance.
                UpdateResourceFileRsp eeh = Response.UnPackSingleJson(strMsg, typeof(UpdateResourceFileRsp)) as UpdateResourceFileRsp;
                _responseCode = eeh.ResponseCode;
                _responseMessage = eeh.ResponseMessage;
            }
            catch (Exception)
            {
                // Any exception makes the method return false instead of propagating, including a
                // null result from the as cast being dereferenced above.
                return false;
            }
            return true;
        }

    }
}
