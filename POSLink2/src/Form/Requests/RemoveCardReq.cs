/*
 * Carries two message lines, a continuous-screen value and a pin pad type for the remove-card
 * prompt. Pack writes them in that order after the command code and "1.62". The framing matches
 * the other requests: 0x02, UTF-8 data ending with Common.ETX, and a trailing LRC byte computed
 * over that data.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("124D1682-3828-45FE-9612-BC5E217C0729"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class RemoveCardReq : Request
    {
        /// <summary>
        /// Set Message1 Label
        /// </summary>
        private string _message1;

        /// <summary>
        /// Set Message2 Label
        /// </summary>
        private string _message2;

        /// <summary>
        /// Continuous 07 Form Pos Sale Screen
        /// </summary>
        private string _continuousScreen;

        /// <summary>
        /// Pin Pad model type
        /// </summary>
        private string _pinpadType;

        public string Message1
        {
            get { return _message1; }
            set { _message1 = value; }
        }

        public string Message2
        {
            get { return _message2; }
            set { _message2 = value; }
        }

        public string ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }

        public string PinpadType
        {
            get { return _pinpadType; }
            set { _pinpadType = value; }
        }

        /// <summary>
        /// With nothing set, Pack still emits five Common.FS separators, the last four followed by
        /// empty values, so every slot keeps its position.
        /// </summary>
        public RemoveCardReq()
        {
            _message1 = "";
            _message2 = "";
            _continuousScreen = "";
            _pinpadType = "";
        }

        /// <summary>
        /// Changing the order of the appended fields changes which value lands in each slot; the
        /// LRC covers the end marker but not the leading 0x02.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A44";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _message1;

            ret += Common.FS;
            ret += _message2;

            ret += Common.FS;
            ret += _continuousScreen;

            ret += Common.FS;
            ret += _pinpadType;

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
