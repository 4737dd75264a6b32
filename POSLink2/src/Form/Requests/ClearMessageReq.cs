/*
 * Builds the fixed clear-message packet: byte 0x02, then the command code and "1.62" joined by
 * Common.FS, then Common.ETX, then a one-byte LRC over everything after the 0x02.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Text;

    internal class ClearMessageReq : Request
    {
        internal ClearMessageReq()
        {

        }

        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A12";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.ETX;

            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
