/*
 * Collects the settings for a text box screen and packs them into one framed packet. The settings
 * are a title and body text, up to three buttons with colors and key mappings, hard-key options, a
 * signature box, a barcode and an input field. Every setting is a string passed through unchanged,
 * so numeric values such as the timeout or input lengths must already be formatted by the caller.
 * Form.ShowTextBox calls Pack either when sending immediately or when queueing, so the properties
 * must be set before that call.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The largest form request: 23 string fields, all sent on every call whether set or not.
    /// </summary>
    [ComVisible(true), Guid("2D006858-B1A1-42FB-B7A3-E25FB21296A1"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ShowTextBoxReq : Request
    {
        /// <summary>
        /// Set Title Text
        /// </summary>
        private string _title;

        /// <summary>
        /// Set Text Box Text
        /// </summary>
        private string _text;

        /// <summary>
        /// Set First Button (Button A) Name
        /// </summary>
        private string _buttonName1;

        /// <summary>
        /// Set First Button Display Color
        /// </summary>
        private string _buttonColor1;

        /// <summary>
        /// Set Second Button (Button B) Name
        /// </summary>
        private string _buttonName2;

        /// <summary>
        /// Set Second Button Display Color
        /// </summary>
        private string _buttonColor2;

        /// <summary>
        /// Set Third Button (Button C) Name
        /// </summary>
        private string _buttonName3;

        /// <summary>
        /// Set Third Button Display Color
        /// </summary>
        private string _buttonColor3;

        /// <summary>
        /// Timeout In Seconds
        /// </summary>
        private string _timeout;

        /// <summary>
        /// Set The Escape Key Button Mapping
        /// </summary>
        private string _buttonKey1;

        /// <summary>
        /// Set The Enter Key Button Mapping
        /// </summary>
        private string _buttonKey2;

        /// <summary>
        /// Set The F2 Key Button Mapping
        /// </summary>
        private string _buttonKey3;

        /// <summary>
        /// Enable HardKey Only 
        /// </summary>
        private string _enableHardKeyOnly;

        /// <summary>
        /// Key Index List There Can Be Pressed
        /// </summary>
        private string _hardKeyList;

        /// <summary>
        /// Need to captuer signature image 
        /// </summary>
        private string _signatureBox;

        /// <summary>
        /// Continuous Pos Sale 07 Form Screen 
        /// </summary>
        private string _continuousScreen;

        /// <summary>
        /// Tells About the format of barcode to display
        /// </summary>
        private string _barcodeType;

        /// <summary>
        /// Contains The Data To Be Displayed on The Barcode.
        /// </summary>
        private string _barcodeData;

        /// <summary>
        /// Input text title
        /// </summary>
        private string _inputTextTitle;

        /// <summary>
        /// Input Text
        /// </summary>
        private string _inputText;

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

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public string ButtonName1
        {
            get { return _buttonName1; }
            set { _buttonName1 = value; }
        }

        public string ButtonColor1
        {
            get { return _buttonColor1; }
            set { _buttonColor1 = value; }
        }

        public string ButtonName2
        {
            get { return _buttonName2; }
            set { _buttonName2 = value; }
        }

        public string ButtonColor2
        {
            get { return _buttonColor2; }
            set { _buttonColor2 = value; }
        }

        public string ButtonName3
        {
            get { return _buttonName3; }
            set { _buttonName3 = value; }
        }

        public string ButtonColor3
        {
            get { return _buttonColor3; }
            set { _buttonColor3 = value; }
        }

        public string Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public string ButtonKey1
        {
            get { return _buttonKey1; }
            set { _buttonKey1 = value; }
        }

        public string ButtonKey2
        {
            get { return _buttonKey2; }
            set { _buttonKey2 = value; }
        }

        public string ButtonKey3
        {
            get { return _buttonKey3; }
            set { _buttonKey3 = value; }
        }

        public string EnableHardKeyOnly
        {
            get { return _enableHardKeyOnly; }
            set { _enableHardKeyOnly = value; }
        }

        public string HardKeyList
        {
            get { return _hardKeyList; }
            set { _hardKeyList = value; }
        }

        public string SignatureBox
        {
            get { return _signatureBox; }
            set { _signatureBox = value; }
        }

        public string ContinuousScreen
        {
            get { return _continuousScreen; }
            set { _continuousScreen = value; }
        }

        public string BarcodeType
        {
            get { return _barcodeType; }
            set { _barcodeType = value; }
        }

        public string BarcodeData
        {
            get { return _barcodeData; }
            set { _barcodeData = value; }
        }

        public string InputTextTitle
        {
            get { return _inputTextTitle; }
            set { _inputTextTitle = value; }
        }

        public string InputText
        {
            get { return _inputText; }
            set { _inputText = value; }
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

        /// <summary>
        /// Every one of the 23 fields starts empty, so a caller that sets only Title and Text still
        /// sends all 23 slots, most of them blank. Null assigned later through a property also
        /// packs as an empty slot.
        /// </summary>
        public ShowTextBoxReq()
        {
            _title = "";
            _text = "";
            _buttonName1 = "";
            _buttonColor1 = "";
            _buttonName2 = "";
            _buttonColor2 = "";
            _buttonName3 = "";
            _buttonColor3 = "";
            _timeout = "";
            _buttonKey1 = "";
            _buttonKey2 = "";
            _buttonKey3 = "";
            _enableHardKeyOnly = "";
            _hardKeyList = "";
            _signatureBox = "";
            _continuousScreen = "";
            _barcodeType = "";
            _barcodeData = "";
            _inputTextTitle = "";
            _inputText = "";
            _inputType = "";
            _minLength = "";
            _maxLength = "";
        }

        /// <summary>
        /// The packet holds 25 values (the command code, "1.62" and the 23 fields) joined by 24
        /// Common.FS separators. Positions are fixed, so inserting a field anywhere but just before
        /// Common.ETX moves every later field.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A56";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _text;

            // Each button's name is followed directly by its color, so names and colors interleave
            // rather than all names coming first.
            ret += Common.FS;
            ret += _buttonName1;

            ret += Common.FS;
            ret += _buttonColor1;

            ret += Common.FS;
            ret += _buttonName2;

            ret += Common.FS;
            ret += _buttonColor2;

            ret += Common.FS;
            ret += _buttonName3;

            ret += Common.FS;
            ret += _buttonColor3;

            // The timeout sits between the third button color and the key mappings, not at the end
            // of the field list.
            ret += Common.FS;
            ret += _timeout;

            // The three key mappings follow the timeout in numeric order, one slot each.
            ret += Common.FS;
            ret += _buttonKey1;

            ret += Common.FS;
            ret += _buttonKey2;

            ret += Common.FS;
            ret += _buttonKey3;

            // The hard-key switch and its key list occupy adjacent slots; the list is sent as
            // whatever string the caller wrote, with no parsing here.
            ret += Common.FS;
            ret += _enableHardKeyOnly;

            ret += Common.FS;
            ret += _hardKeyList;

            ret += Common.FS;
            // The signature-box and continuous-screen values are sent as given; Pack applies no
            // defaults to them beyond the empty string from the constructor.
            ret += _signatureBox;

            ret += Common.FS;
            ret += _continuousScreen;

            // Barcode type and data are sent as a pair; Pack does not check that data is present
            // when a type is set, or the reverse.
            ret += Common.FS;
            ret += _barcodeType;

            ret += Common.FS;
            ret += _barcodeData;

            // The five input-field settings close the field list, just before the end marker.
            ret += Common.FS;
            ret += _inputTextTitle;

            ret += Common.FS;
            ret += _inputText;

            ret += Common.FS;
            ret += _inputType;

            ret += Common.FS;
            ret += _minLength;

            ret += Common.FS;
            ret += _maxLength;

            // The end marker is part of the checksummed data, because only the first character is
            // cut off below.
            ret += Common.ETX;

            // UTF-8 encoding means a long Text with non-ASCII characters produces more bytes than
            // characters; the byte count, not the character count, sizes the packet.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // Final layout is 0x02, the encoded data, then the LRC; for 300 data bytes the packet
            // is 302 bytes with the LRC at index 301.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
