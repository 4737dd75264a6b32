/*
 * Reads the reply to a set-variable request: the response code and message, plus multi-merchant
 * data taken from a nested additional-information field in 0x1C-separated text.
 */
using System;
using System.Text;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of SetVariable command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("1E3D9FB0-B216-4CD3-92C8-18268A9AC653")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class SetVariableRsp : Response
    {
        /// <summary>
        /// Remains null until UnPack succeeds, because the constructor leaves it unset.
        /// </summary>
        private MultiMerchant _multiMerchant;

        #region "Properties"
        /// <summary>
        /// Multi-Merchant information
        /// </summary>
        public MultiMerchant MultiMerchant { get => _multiMerchant; set => _multiMerchant = value; }

        #endregion

        public SetVariableRsp()
        {
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // Removes the first three and last two characters before splitting on 0x1C.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            AdditionalInfoRspSplit split = new AdditionalInfoRspSplit();
            // Field 4 holds nested additional data; AdditionalInfoRspSplit parses it, and only its
            // MultiMerchant part is stored here.
            split.Unpack(strAry[4]);
            _multiMerchant = split.MultiMerchant;
            return true;
        }

        /// <summary>
        /// This reply has no JSON form here; the buffer is ignored and false is returned.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
