/*
 * Holds a centered message screen's title, two message lines, a timeout, a pin pad type and an
 * icon name. Pack serializes them in that order into a framed packet with a leading 0x02 and a
 * trailing LRC byte. The values are plain strings passed through unchanged.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("2EEFD193-EBC3-418E-9D43-032A1B76EE7C"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ShowMessageCenterReq : Request
    {
        /// <summary>
        /// Set Title
        /// </summary>
        private string _title;

        /// <summary>
        /// Set Message1 Label
        /// </summary>
        private string _message1;

        /// <summary>
        /// Set Message2 Label
        /// </summary>
        private string _message2;

        /// <summary>
        /// Need User Timeout Seconds
        /// </summary>
        private string _timeout;

        /// <summary>
        /// Pin Pad model type
        /// </summary>
        private string _pinpadType;

        /// <summary>
        /// Icon Name
        /// </summary>
        private string _iconName;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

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

        public string Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public string PinpadType
        {
            get { return _pinpadType; }
            set { _pinpadType = value; }
        }

        public string IconName
        {
            get { return _iconName; }
            set { _iconName = value; }
        }

        /// <summary>
        /// Empty defaults mean a message with no icon still sends an empty IconName slot at the
        /// end.
        /// </summary>
        public ShowMessageCenterReq()
        {
            _title = "";
            _message1 = "";
            _message2 = "";
            _timeout = "";
            _pinpadType = "";
            _iconName = "";
        }

        /// <summary>
        /// Writes eight values, the command code, "1.62" and the six fields, separated by seven
        /// Common.FS separators and closed by Common.ETX.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A24";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _message1;

            ret += Common.FS;
            ret += _message2;

            ret += Common.FS;
            ret += _timeout;

            ret += Common.FS;
            ret += _pinpadType;

            ret += Common.FS;
            ret += _iconName;

            ret += Common.ETX;

            // The first character is cut before UTF-8 encoding, so the LRC includes the end marker
            // but not the start byte.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // For 40 data bytes, pkt is 42 bytes: 0x02, then the data at indexes 1 to 40, then the
            // LRC at index 41.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
