/*
 * Builds the packet for a general message screen. It carries two display messages, a title,
 * top-down, tax and total lines, an image name and description, and a line-item action with its
 * index. Pack writes these after the command code and "1.62", each behind a Common.FS, closes with
 * Common.ETX and appends an LRC byte over the UTF-8 data.
 */
namespace POSLink2.Form.Requests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("392326C4-5F95-4D36-9279-FD984D1F223B"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ShowMessageReq : Request
    {
        /// <summary>
        /// Displays a message on PINPAD for a signature or a general message.
        /// </summary>
        private string _displayMessage1;

        /// <summary>
        /// Display title text
        /// </summary>
        private string _title;

        /// <summary>
        /// Display message text
        /// </summary>
        private string _displayMessage2;

        /// <summary>
        /// Display TopDown Field Text
        /// </summary>
        private string _topDown;

        /// <summary>
        /// Display Tax Field Text
        /// </summary>
        private string _taxLine;

        /// <summary>
        /// Display Total Field Text
        /// </summary>
        private string _totalLine;

        /// <summary>
        /// Request Terminal Display Image Filename
        /// </summary>
        private string _imageName;

        /// <summary>
        /// Image Description
        /// </summary>
        private string _imageDescription;

        /// <summary>
        /// Tell POS To Control LineItem Info Should Void Or Add, RF, RV, AD, VD
        /// </summary>
        private string _lineItemAction;

        /// <summary>
        /// Tell POS Which Line Item Should Update Or Insert.
        /// </summary>
        private string _itemIndex;

        public string DisplayMessage1
        {
            get { return _displayMessage1; }
            set { _displayMessage1 = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string DisplayMessage2
        {
            get { return _displayMessage2; }
            set { _displayMessage2 = value; }
        }

        public string TopDown
        {
            get { return _topDown; }
            set { _topDown = value; }
        }

        public string TaxLine
        {
            get { return _taxLine; }
            set { _taxLine = value; }
        }

        public string TotalLine
        {
            get { return _totalLine; }
            set { _totalLine = value; }
        }

        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        public string ImageDescription
        {
            get { return _imageDescription; }
            set { _imageDescription = value; }
        }

        public string LineItemAction
        {
            get { return _lineItemAction; }
            set { _lineItemAction = value; }
        }

        public string ItemIndex
        {
            get { return _itemIndex; }
            set { _itemIndex = value; }
        }

        /// <summary>
        /// All ten fields start empty; an unset field is still written as an empty slot, so the
        /// packet always has ten field positions after the version.
        /// </summary>
        public ShowMessageReq()
        {
            _displayMessage1 = "";
            _title = "";
            _displayMessage2 = "";
            _topDown = "";
            _taxLine = "";
            _totalLine = "";
            _imageName = "";
            _imageDescription = "";
            _lineItemAction = "";
            _itemIndex = "";
        }

        /// <summary>
        /// Wire order follows field declaration order, which puts DisplayMessage1 ahead of Title;
        /// swapping the appended lines swaps what lands in those slots.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A10";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _displayMessage1;

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _displayMessage2;

            ret += Common.FS;
            ret += _topDown;

            ret += Common.FS;
            ret += _taxLine;

            ret += Common.FS;
            ret += _totalLine;

            ret += Common.FS;
            // Image name and description go out as two adjacent slots; Pack sends the description
            // even when no image name is set.
            ret += _imageName;

            ret += Common.FS;
            ret += _imageDescription;

            ret += Common.FS;
            // Action and index are independent strings; nothing here ties an action value to a
            // non-empty index.
            ret += _lineItemAction;

            ret += Common.FS;
            ret += _itemIndex;

            ret += Common.ETX;

            // Cuts the first character and UTF-8 encodes the rest, end marker included, so the LRC
            // covers every byte except the leading 0x02.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // pkt is two bytes longer than dat: 0x02 at index 0, dat from index 1, and the LRC
            // last.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
