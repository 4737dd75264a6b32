/*
 * Packs the Saf summary request. Its only caller-set field is SafIndicator, which is written as
 * raw text after the fixed literals and framed like the other report requests.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using POSLink2.Const;
using POSLink2.Util;

namespace POSLink2.Report
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("606EB584-1F79-4CC6-BDFF-5368D7DA2D2D")]
    public class SafSummaryReportReq : Request
    {
        /// <summary>
        /// Starts as empty text, so an unset indicator packs as an empty field. The setter stores
        /// any string without a check, including null, which concatenation also packs as empty.
        /// </summary>
        private string _safIndicator;

        public SafSummaryReportReq()
        {
            _safIndicator = "";
        }

        internal byte[] Pack()
        {
            var ret = "";
            ret += (char) Asc.Stx;
            ret += "R10";
            ret += (char) Asc.Fs;
            ret += "1.62";
            ret += (char)Asc.Fs;
            ret += _safIndicator;
            ret += (char) Asc.Etx;

            // The check byte is computed over the bytes from after Stx through Etx, and the buffer
            // is Stx, then the message, then the check byte.
            var message = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            var lrc = Common.CreateLrc(message);

            var buffer = new byte[message.Length + 2];
            buffer[0] = (byte) Asc.Stx;
            Array.Copy(message, 0, buffer, 1, message.Length);
            buffer[message.Length + 1] = lrc;
            return buffer;
        }
        #region Getter/Setter

        public string SafIndicator
        {
            get { return _safIndicator; }
            set { _safIndicator = value;}
        }
        #endregion
    }
}
