namespace POSLink2.Form.Requests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// COM clients bind to this fixed Guid, and AutoDual exposes members in declaration order, so
    /// keep both stable.
    /// </summary>
    [ComVisible(true), Guid("CBFD547B-EEB9-4FB8-8ECE-3AFF808E3F0B"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ShowDialogFormReq : Request
    {
        /// <summary>
        /// Set Title Text
        /// </summary>
        private string _title;

        /// <summary>
        /// Set First Label
        /// </summary>
        private string _label1;

        /// <summary>
        /// Set First Label Editable Property (If Editable, Set All Preset Text)
        /// </summary>
        private string _label1Property;

        /// <summary>
        /// Set Second Label
        /// </summary>
        private string _label2;

        /// <summary>
        /// Set Second Label Editable Property (If Editable, Set All Preset Text)
        /// </summary>
        private string _label2Property;

        /// <summary>
        /// Set Third Label
        /// </summary>
        private string _label3;

        /// <summary>
        /// Set Third Label Editable Property (If Editable, Set All Preset Text)
        /// </summary>
        private string _label3Property;

        /// <summary>
        /// Set forth Label
        /// </summary>
        private string _label4;

        /// <summary>
        /// Set forth Label Editable Property (If Editable, Set All Preset Text)
        /// </summary>
        private string _label4Property;

        /// <summary>
        /// Button Type, 0 - Cancel, 1 - OK
        /// </summary>
        private string _buttonType;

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

        public string Label1
        {
            get { return _label1; }
            set { _label1 = value; }
        }

        public string Label1Property
        {
            get { return _label1Property; }
            set { _label1Property = value; }
        }

        public string Label2
        {
            get { return _label2; }
            set { _label2 = value; }
        }

        public string Label2Property
        {
            get { return _label2Property; }
            set { _label2Property = value; }
        }

        public string Label3
        {
            get { return _label3; }
            set { _label3 = value; }
        }

        public string Label3Property
        {
            get { return _label3Property; }
            set { _label3Property = value; }
        }

        public string Label4
        {
            get { return _label4; }
            set { _label4 = value; }
        }

        public string Label4Property
        {
            get { return _label4Property; }
            set { _label4Property = value; }
        }

        public string ButtonType
        {
            get { return _buttonType; }
            set { _buttonType = value; }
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
        /// All fields start empty so an unset value is still sent as an empty slot and later fields
        /// keep their positions.
        /// </summary>
        public ShowDialogFormReq()
        {
            _title = "";
            _label1 = "";
            _label1Property = "";
            _label2 = "";
            _label2Property = "";
            _label3 = "";
            _label3Property = "";
            _label4 = "";
            _label4Property = "";
            _buttonType = "";
            _timeout = "";
            _continuousScreen = "";
        }

        /// <summary>
        /// Sends the title, then each label followed by its property, then button type, timeout and
        /// continuous screen; fields are read by position, so keep this order.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A68";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _label1;

            ret += Common.FS;
            ret += _label1Property;

            ret += Common.FS;
            ret += _label2;

            ret += Common.FS;
            ret += _label2Property;

            ret += Common.FS;
            ret += _label3;

            ret += Common.FS;
            ret += _label3Property;

            ret += Common.FS;
            ret += _label4;

            ret += Common.FS;
            ret += _label4Property;

            ret += Common.FS;
            ret += _buttonType;

            ret += Common.FS;
            ret += _timeout;

            ret += Common.FS;
            ret += _continuousScreen;

            ret += Common.ETX;

            // Only the first character is removed, which relies on Common.STX being one character;
            // the checksum then spans the command through ETX.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // With all twelve fields empty and single-byte separators, dat is 3 + 1 + 4 + 12 + 1 =
            // 21 bytes and the packet is 23.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            // The LRC is the last byte and is not part of its own input.
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
