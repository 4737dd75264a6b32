/*
 * Internal fieldless request; Pack frames A64 and 1.62 between STX and ETX, split by a field
 * separator, and appends a Common.CreateLrc byte computed over everything after STX.
 */
namespace POSLink2.Device
{
    using System;
    using System.Text;

    internal class CardInsertDetectionReq : Request
    {
        internal CardInsertDetectionReq()
        {
        }

        internal byte[] Pack()
        {
            string post = "";
            post += ((char)2).ToString();
            post += "A64";
            post += ((char)28).ToString();
            post += "1.62";
            post += ((char)3).ToString();

            byte[] tmpBuffer = Encoding.GetEncoding("utf-8").GetBytes(post.Substring(1, post.Length - 1));

            byte tmpRev = Common.CreateLrc(tmpBuffer);

            // A64, the separator, 1.62 and ETX encode to 9 bytes; adding STX and the trailing byte
            // gives an 11-byte frame.
            byte[] reqBuffer = new byte[tmpBuffer.Length + 2];

            reqBuffer[0] = 2;

            Array.Copy(tmpBuffer, 0, reqBuffer, 1, tmpBuffer.Length);

            reqBuffer[tmpBuffer.Length + 1] = tmpRev;

            return reqBuffer;
        }
    }
}
