/*
 * Holds a dialog's title, up to four button names, a timeout and a continuous-screen value, all as
 * strings that Pack copies into a framed packet. Pack does not parse or validate any of them, so a
 * timeout such as "abc" is packed exactly as typed.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("6B88F195-F4C0-4489-A9A7-0DC971A6D47C"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ShowDialogReq : Request
    {
        /// <summary>
        /// Set Title Text
        /// </summary>
        private string _title;

        /// <summary>
        /// Set First Button (Button A) Name
        /// </summary>
        private string _buttonName1;

        /// <summary>
        /// Set Second Button (Button B) Name
        /// </summary>
        private string _buttonName2;

        /// <summary>
        /// Set Third Button (Button C) Name
        /// </summary>
        private string _buttonName3;

        /// <summary>
        /// Set Forth Button Name
        /// </summary>
        private string _buttonName4;

        /// <summary>
        /// Need User Timeout Seconds
        /// </summary>
        private string _timeout;

        /// <summary>
        /// Continuous 07 Form Pos Sale Screen
        /// </summary>
        private string _continuousScreen;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string ButtonName1
        {
            get { return _buttonName1; }
            set { _buttonName1 = value; }
        }

        public string ButtonName2
        {
            get { return _buttonName2; }
            set { _buttonName2 = value; }
        }

        public string ButtonName3
        {
            get { return _buttonName3; }
            set { _buttonName3 = value; }
        }

        public string ButtonName4
        {
            get { return _buttonName4; }
            set { _buttonName4 = value; }
        }

        public string Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public string ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }

        /// <summary>
        /// All seven fields default to empty strings, so a dialog with only ButtonName1 set still
        /// sends empty slots for buttons two to four.
        /// </summary>
        public ShowDialogReq()
        {
            _title = "";
            _buttonName1 = "";
            _buttonName2 = "";
            _buttonName3 = "";
            _buttonName4 = "";
            _timeout = "";
            _continuousScreen = "";
        }

        /// <summary>
        /// Writes nine values (the command code, "1.62" and the seven fields in declaration order)
        /// with eight Common.FS separators between them, whether or not the fields are empty.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A06";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _buttonName1;

            ret += Common.FS;
            ret += _buttonName2;

            ret += Common.FS;
            ret += _buttonName3;

            // ButtonName4 comes right after the third button and before the timeout; appending a
            // new field anywhere but just before Common.ETX would shift the timeout and
            // continuous-screen slots.
            ret += Common.FS;
            ret += _buttonName4;

            ret += Common.FS;
            ret += _timeout;

            ret += Common.FS;
            ret += _continuousScreen;

            ret += Common.ETX;

            // The LRC is computed over the encoded data, including the trailing end marker but
            // excluding the 0x02 that is placed separately below.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // The packet is two bytes longer than the data: 0x02 first, the data copied from index
            // 1, and the LRC in the last slot.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
