/*
 * Parses the terminal's reply to a token administrative request into a response code and message,
 * followed by a token, its serial number, a masked PAN and an expiry date, each read by fixed
 * position from 0x1C-separated text. The constructor sets nothing, so every field stays null until
 * UnPack succeeds.
 */
using System;
using System.Text;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary>
    /// Response of TokenAdministrative command
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("E02A5A64-68EF-4A83-8E1C-E466028F3238")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class TokenAdministrativeRsp : Response
    {
        /// <summary>
        /// Filled from field 4 of the split reply.
        /// </summary>
        private string _token;
        /// <summary>
        /// Filled from field 5 of the split reply.
        /// </summary>
        private string _tokenSN;
        /// <summary>
        /// Filled from field 6 of the split reply.
        /// </summary>
        private string _maskedPAN;
        /// <summary>
        /// Filled from field 7 of the split reply.
        /// </summary>
        private string _expiryDate;
        #region "Properties"
        /// <summary>
        /// Token
        /// </summary>
        public string Token { get => _token; set => _token = value; }
        /// <summary>
        /// Token serial no.
        /// </summary>
        public string TokenSN { get => _tokenSN; set => _tokenSN = value; }
        /// <summary>
        /// Masked PAN
        /// </summary>
        public string MaskedPAN { get => _maskedPAN; set => _maskedPAN = value; }
        /// <summary>
        /// Expiry Date in YYMM
        /// </summary>
        public string ExpiryDate { get => _expiryDate; set => _expiryDate = value; }
        #endregion
        public TokenAdministrativeRsp()
        {

        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal bool UnPack(byte[] buffer)
        {
            // ISO-8859-1 maps each byte to one character, so the minimum length of 5 counts bytes.
            string strMsg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);

            // STX + CMD + FS + RC + LRC = 5
            if (strMsg.Length < 5)
            {
                return false;
            }
            // Drops three leading and two trailing characters before the split.
            strMsg = strMsg.Substring(3, strMsg.Length - 5);
            // Eight fields are read, so the array returned by Common.FillStringArray must have at
            // least eight entries.
            string[] strAry = Common.FillStringArray((strMsg.Split(new char[] { '\u001C' })));
            _responseCode = strAry[2];
            _responseMessage = strAry[3];
            // For split fields [x, y, code, message, token, serial, pan, expiry], this reads
            // token, serial, pan and expiry in that order.
            _token = strAry[4];
            _tokenSN = strAry[5];
            _maskedPAN = strAry[6];
            _expiryDate = strAry[7];
            return true;
        }

        /// <summary>
        /// This reply has no JSON form here; false is always returned.
        /// </summary>
        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
