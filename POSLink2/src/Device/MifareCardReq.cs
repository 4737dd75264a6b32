/*
 * COM-visible Mifare card request holding seven string fields; Pack frames A76 and 1.62 followed
 * by those fields in a fixed order, separated by field separators (28) between STX (2) and ETX
 * (3), and appends a byte from Common.CreateLrc computed over everything after STX.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("79BE8930-ED9F-491F-BE6C-8CB285250CD8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class MifareCardReq : Request
    {
        private string _m1Command;
        private string _blockNo;
        private string _password;
        private string _passwordType;
        private string _blockValue;
        private string _updateBlockNo;
        private string _timeout;

        public string M1Command
        {
            get
            {
                return this._m1Command;
            }

            set
            {
                this._m1Command = value;
            }
        }

        public string BlockNo
        {
            get
            {
                return this._blockNo;
            }

            set
            {
                this._blockNo = value;
            }
        }

        public string Password
        {
            get
            {
                return this._password;
            }

            set
            {
                this._password = value;
            }
        }

        public string PasswordType
        {
            get
            {
                return this._passwordType;
            }

            set
            {
                this._passwordType = value;
            }
        }

        public string BlockValue
        {
            get
            {
                return this._blockValue;
            }

            set
            {
                this._blockValue = value;
            }
        }

        public string UpdateBlockNo
        {
            get
            {
                return this._updateBlockNo;
            }

            set
            {
                this._updateBlockNo = value;
            }
        }

        public string Timeout
        {
            get
            {
                return this._timeout;
            }

            set
            {
                this._timeout = value;
            }
        }

        /// <summary>
        /// All seven fields start empty, so an unset field is still sent as an empty slot and later
        /// fields keep their positions.
        /// </summary>
        public MifareCardReq()
        {
            this._m1Command = "";
            this._blockNo = "";
            this._password = "";
            this._passwordType = "";
            this._blockValue = "";
            this._updateBlockNo = "";
            this._timeout = "";
        }

        /// <summary>
        /// Field order is fixed: command, block number, password, password type, block value,
        /// update block number, timeout; swapping any pair changes each field's slot in the frame.
        /// </summary>
        internal byte[] Pack()
        {
            string post = "";
            post += ((char)2).ToString();
            post += "A76";
            post += ((char)28).ToString();
            post += "1.62";
            post += ((char)28).ToString();
            post += this._m1Command;
            post += ((char)28).ToString();
            post += this._blockNo;
            post += ((char)28).ToString();
            // The password is placed into the frame exactly as given.
            post += this._password;
            post += ((char)28).ToString();
            post += this._passwordType;
            post += ((char)28).ToString();
            post += this._blockValue;
            post += ((char)28).ToString();
            post += this._updateBlockNo;
            post += ((char)28).ToString();
            post += this._timeout;
            post += ((char)3).ToString();

            // The STX is cut off before UTF-8 encoding so the Common.CreateLrc byte covers only
            // A76 through ETX; a non-ASCII character in any field takes more than one byte.
            byte[] tmpBuffer = Encoding.GetEncoding("utf-8").GetBytes(post.Substring(1, post.Length - 1));

            byte tmpRev = Common.CreateLrc(tmpBuffer);

            // Two spare bytes hold the STX and the trailing byte: with all seven fields empty the
            // encoded part is 16 bytes (3 + 1 + 4 + 7 + 1), so the frame is 18.
            byte[] reqBuffer = new byte[tmpBuffer.Length + 2];

            reqBuffer[0] = 2;

            Array.Copy(tmpBuffer, 0, reqBuffer, 1, tmpBuffer.Length);

            // The Common.CreateLrc byte is always the last byte of the frame.
            reqBuffer[tmpBuffer.Length + 1] = tmpRev;

            return reqBuffer;
        }
    }
}
