/*
 * COM-visible print request; Pack frames A60, 1.62 and the PrintCopy and PrintData strings,
 * separated by field separators (28) between STX (2) and ETX (3), and appends a Common.CreateLrc
 * byte.
 */
namespace POSLink2.Device
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [Guid("29F70662-4FFC-4ED7-90C6-F27C2BB46D66")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class PrinterReq : Request
    {
        private string _printCopy;

        private string _printData;

        public string PrintCopy
        {
            get
            {
                return this._printCopy;
            }

            set
            {
                this._printCopy = value;
            }
        }

        public string PrintData
        {
            get
            {
                return this._printData;
            }

            set
            {
                this._printData = value;
            }
        }

        public PrinterReq()
        {
            // Both fields start empty, so unset values travel as empty slots.
            this._printCopy = "";
            this._printData = "";
        }


        internal byte[] Pack()
        {
            string post = "";
            post += ((char)2).ToString();
            post += "A60";
            post += ((char)28).ToString();
            post += "1.62";
            post += ((char)28).ToString();
            post += this._printCopy;
            post += ((char)28).ToString();
            post += this._printData;
            post += ((char)3).ToString();

            // STX is removed before encoding so the Common.CreateLrc byte covers A60 through ETX;
            // UTF-8 may turn one print character into several bytes.
            byte[] tmpBuffer = Encoding.GetEncoding("utf-8").GetBytes(post.Substring(1, post.Length - 1));

            byte tmpRev = Common.CreateLrc(tmpBuffer);

            // With both fields empty the encoded part is 11 bytes, so the frame is 13; PrintCopy
            // set to 2 makes it 14.
            byte[] reqBuffer = new byte[tmpBuffer.Length + 2];

            reqBuffer[0] = 2;

            Array.Copy(tmpBuffer, 0, reqBuffer, 1, tmpBuffer.Length);

            reqBuffer[tmpBuffer.Length + 1] = tmpRev;

            return reqBuffer;
        }
    }
}
