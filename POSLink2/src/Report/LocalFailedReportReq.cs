/*
 * Builds the fixed failed-report request frame, which has no caller-set fields.
 */
using System;
using System.Text;
using POSLink2.Const;

namespace POSLink2.Report
{
    internal class LocalFailedReportReq : Request
    {
        internal LocalFailedReportReq()
        {
        }
        /// <summary>
        /// Example: Stx, "R04", Fs, "1.62" and Etx make 10 characters; the 9 after Stx are encoded
        /// and checked, giving an 11-byte buffer.
        /// </summary>
        internal byte[] Pack()
        {
            var ret = "";
            ret += (char) Asc.Stx;
            ret += "R04";
            ret += (char)Asc.Fs;
            ret += "1.62";
            ret += (char) Asc.Etx;

            var message = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            var lrc = Common.CreateLrc(message);

            var buffer = new byte[message.Length + 2];
            buffer[0] = (byte) Asc.Stx;
            Array.Copy(message, 0, buffer, 1, message.Length);
            buffer[message.Length + 1] = lrc;
            return buffer;
        }
    }
}
