using System;
using System.Runtime.InteropServices;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary> Token Administrative </summary>
    [ComVisible(true)]
    [Guid("9A651252-38A7-4111-A4FF-74A168284BE7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TokenAdministrativeReq : Request
    {
        /// <summary>
        /// EDC Type
        /// </summary>
        public Const.EdcType EdcType
        {
            get { return Common.ParseStringToEdcType(_edcType); }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        /// <summary>
        /// M: Token Command:
        /// 00-Logon to server to get the Token;
        /// 01-Lock Token: query is locked or unlocked;
        /// 02-Sync Token
        /// </summary>
        public string TokenCommand
        {
            get { return _tokenCommand; }
            set { _tokenCommand = value; }
        }

        /// <summary>
        /// C: Token:
        /// 06 character numeric string
        /// </summary>
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        /// <summary>
        /// C: Token SN:
        /// 32 Digits Character String
        /// Used to lock token
        /// </summary>
        public string TokenSN
        {
            get { return _tokenSN; }
            set { _tokenSN = value; }
        }

        /// <summary>
        /// C: Expiry Date:
        /// yyMM
        /// Used for locking token
        /// </summary>
        public string ExpiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }

        private string _edcType;
        private string _tokenCommand;
        private string _token;
        private string _tokenSN;
        private string _expiryDate;
        /// <summary></summary>
        public TokenAdministrativeReq()
        {
            // Empty defaults let conditional fields such as Token or TokenSN stay unset while
            // still sending their separators, so ExpiryDate keeps the last position.
            _tokenCommand = "";
            _token = "";
            _tokenSN = "";
            _expiryDate = "";
        }

        internal byte[] Pack()
        {
            string message = "";
            message += "\u0002";
            message += "A66";
            message += "\u001C";
            message += "1.62";
            message += "\u001C";
            // _edcType has no default; an unset EdcType appends nothing and leaves an empty field.
            message += _edcType;
            message += "\u001C";
            message += _tokenCommand;
            message += "\u001C";
            message += _token;
            message += "\u001C";
            message += _tokenSN;
            message += "\u001C";
            // Last field; ETX follows with no 0x1C, unlike the earlier fields.
            message += _expiryDate;
            message += "\u0003";

            // Drops the leading STX before encoding, so the LRC covers the UTF-8 bytes from the
            // first header field through ETX.
            byte[] encodedString = System.Text.Encoding.GetEncoding("utf-8").GetBytes(message.Substring(1, message.Length - 1));
            byte lrc = Common.CreateLrc(encodedString);
            // STX and LRC add two bytes to the encoded length.
            byte[] buffer = new byte[encodedString.Length + 2];
            buffer[0] = 2;
            Array.Copy(encodedString, 0, buffer, 1, encodedString.Length);
            buffer[encodedString.Length + 1] = lrc;
            return buffer;
        }
    }

}
