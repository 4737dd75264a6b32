/*
 * COM-visible camera scan request; Pack frames A70, 1.62, reader and timeout between STX (2) and
 * ETX (3), split by field separators (28), then adds a trailing byte from Common.CreateLrc.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("79F11D41-64E7-4E7B-A89C-D7A1B55E0E6F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CameraScanReq : Request
    {
        private string _reader;
        private string _timeout;

        public string Reader
        {
            get
            {
                return this._reader;
            }

            set
            {
                this._reader = value;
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

        public CameraScanReq()
        {
            // Unset fields are sent as empty slots between separators.
            this._reader = "";
            this._timeout = "";
        }

        internal byte[] Pack()
        {
            string post = "";
            post += ((char)2).ToString();
            post += "A70";
            post += ((char)28).ToString();
            post += "1.62";
            post += ((char)28).ToString();
            post += this._reader;
            post += ((char)28).ToString();
            post += this._timeout;
            post += ((char)3).ToString();

            // STX is cut off before encoding, so the Common.CreateLrc byte covers A70 through ETX
            // only; UTF-8 can make one character several bytes.
            byte[] tmpBuffer = Encoding.GetEncoding("utf-8").GetBytes(post.Substring(1, post.Length - 1));

            byte tmpRev = Common.CreateLrc(tmpBuffer);

            // Adds room for STX and the trailing byte: with both fields empty the encoded part is
            // 11 bytes, giving a 13-byte frame.
            byte[] reqBuffer = new byte[tmpBuffer.Length + 2];

            reqBuffer[0] = 2;

            Array.Copy(tmpBuffer, 0, reqBuffer, 1, tmpBuffer.Length);

            reqBuffer[tmpBuffer.Length + 1] = tmpRev;

            return reqBuffer;
        }
    }
}
