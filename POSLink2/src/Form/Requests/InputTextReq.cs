/*
 * Holds the settings for a text-entry prompt as strings and serializes them into one framed
 * packet. Callers set the properties, then Form.InputText calls Pack. Pack writes the command
 * code, "1.62" and the seven fields in fixed order, each after a Common.FS, closes with Common.ETX
 * and appends a one-byte LRC.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("3E29AB83-5B2F-4241-ABA0-FACF16CF92BC"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class InputTextReq : Request
    {
        /// <summary>
        /// Set Title Text
        /// </summary>
        private string _title;

        /// <summary>
        /// Set Input Text Type
        /// </summary>
        private string _inputType;

        /// <summary>
        /// Set Input Text Minimum Length
        /// </summary>
        private string _minLength;

        /// <summary>
        /// Set Input Text Max Length
        /// </summary>
        private string _maxLength;

        /// <summary>
        /// Set Default Value
        /// </summary>
        private string _defaultValue;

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

        public string InputType
        {
            get { return _inputType; }
            set { _inputType = value; }
        }

        public string MinLength
        {
            get { return _minLength; }
            set { _minLength = value; }
        }

        public string MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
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
        /// Every field starts empty, so an unset field still packs as an empty slot and the
        /// positions of later fields do not shift.
        /// </summary>
        public InputTextReq()
        {
            _title = "";
            _inputType = "";
            _minLength = "";
            _maxLength = "";
            _defaultValue = "";
            _timeout = "";
            _continuousScreen = "";
        }

        /// <summary>
        /// Field order here is the wire order: eight Common.FS separators between nine values. A
        /// property set to null concatenates as an empty string, the same as leaving it unset.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A36";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _inputType;

            ret += Common.FS;
            ret += _minLength;

            ret += Common.FS;
            ret += _maxLength;

            ret += Common.FS;
            ret += _defaultValue;

            ret += Common.FS;
            ret += _timeout;

            ret += Common.FS;
            ret += _continuousScreen;

            ret += Common.ETX;

            // Drops the first character of the built string and encodes the rest as UTF-8, so a
            // non-ASCII title character takes two or more bytes and the packet size counts bytes,
            // not characters.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // For 20 data bytes the packet is 22 bytes: 0x02 at index 0, the data at indexes 1 to
            // 20, and the LRC at index 21.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
