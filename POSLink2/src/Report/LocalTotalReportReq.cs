/*
 * Packs a total report request that carries the EdcType code and the CardType code as two
 * positional fields after the fixed literals. The message is framed by Asc.Stx and Asc.Etx, and
 * the Common.CreateLrc byte is appended.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using POSLink2.Const;

namespace POSLink2.Report
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("E616BC2A-12BC-4066-81FB-2893880801DF")]
    public class LocalTotalReportReq : Request
    {
        /// <summary>
        /// _edcType has no default, so it packs as an empty field until EdcType is set; _cardType
        /// starts as empty text, which packs the same way.
        /// </summary>
        private string _edcType;
        private string _cardType;

        public LocalTotalReportReq()
        {
            _cardType = "";
        }

        internal byte[] Pack()
        {
            var ret = "";
            ret += (char)Asc.Stx;
            ret += "R00";
            ret += (char)Asc.Fs;
            ret += "1.62";
            ret += (char) Asc.Fs;
            ret += _edcType;
            ret += (char) Asc.Fs;
            ret += _cardType;
            ret += (char)Asc.Etx;

            // The Stx character is stripped before encoding, so the check byte covers the literals
            // through Etx. The Stx byte is restored at index 0 and the check byte goes last.
            var message = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            var lrc = Common.CreateLrc(message);

            var buffer = new byte[message.Length + 2];
            buffer[0] = (byte) Asc.Stx;
            Array.Copy(message, 0, buffer, 1, message.Length);
            buffer[message.Length + 1] = lrc;
            return buffer;
        }

        #region Getter/Setter
        public EdcType EdcType
        {
            get
            {
                return Common.ParseStringToEdcType(_edcType);
            }
            set { _edcType = Common.ParseEdcTypeToString(value); }
        }

        

        public CardType CardType
        {
            get
            {
                return Common.ParseStringToCardType(_cardType);
            }
            set
            {
                _cardType = Common.ParseCardTypeToString(value);
            }
        }
        #endregion
    }
}
