namespace POSLink2.Form.Requests
{
    using global::POSLink2.Util;
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    [ComVisible(true), Guid("B008CBBA-08D6-4912-973A-9DB8CB0CC8D2"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class ShowItemReq : Request
    {
        /// <summary>
        /// Set Title Text
        /// </summary>
        private string _title;

        /// <summary>
        /// Top Down Message
        /// </summary>
        private string _topdown;

        /// <summary>
        /// Tax Amount Message
        /// </summary>
        private string _taxLine;

        /// <summary>
        /// Total Amount Message
        /// </summary>
        private string _totalLine;

        /// <summary>
        /// The Detail On Current Line Item
        /// </summary>
        private string _itemDetail;
        
        /// <summary>
        /// Tell POS To Control LineItem Info Should Void Or Add, RF, RV, AD, VD
        /// </summary>
        private string _lineItemAction;

        /// <summary>
        /// Tell POS Which Line Item Should Update Or Insert.
        /// </summary>
        private string _itemIndex;

        /// <summary>
        /// Set Title Text
        /// </summary>
        public string Title { get { return _title; } set { _title = value; } }

        /// <summary>
        /// Top Down Message
        /// </summary>
        public string Topdown { get { return _topdown; } set { _topdown = value; } }

        /// <summary>
        /// Tax Amount Message
        /// </summary>
        public string TaxLine { get { return _taxLine; } set { _taxLine = value; } }

        /// <summary>
        /// Total Amount Message
        /// </summary>
        public string TotalLine { get { return _totalLine; } set { _totalLine = value; } }

        /// <summary>
        /// The Detail/Information On Current Line Item
        /// </summary>
        public string ItemDetail { get { return _itemDetail; } set { _itemDetail = value; } }

        /// <summary>
        /// Tell POS To Control LineItem Info Should Void Or Add, RF, RV, AD, VD
        /// </summary>
        public string LineItemAction { get { return _lineItemAction; } set { _lineItemAction = value; } }

        /// <summary>
        /// Tell POS Which Line Item Should Update Or Insert.
        /// </summary>
        public string ItemIndex { get { return _itemIndex; } set { _itemIndex = value; } }

        /// <summary>
        /// Fields start as empty strings, so unset values still occupy their slot as an empty field
        /// between separators.
        /// </summary>
        public ShowItemReq()
        {
            _title = "";
            _topdown = "";
            _taxLine = "";
            _totalLine = "";
            _itemDetail = "";
            _lineItemAction = "";
            _itemIndex = "";
        }

        /// <summary>
        /// Builds ItemDetail from packed items joined with '|', replacing any value set through the
        /// property. A null or empty array clears it, and a null element throws when its Pack is
        /// called.
        /// </summary>
        public void SetItemDetail(global::POSLink2.Util.ItemDetail[] itemDetails)
        {
            if(itemDetails == null || itemDetails.Length == 0)
            {
                _itemDetail = "";
                return;
            }

            // Example: items that pack to "A" and "B" give "A|B" before the separator cleanup.
            string str = "";
            for(int i = 0; i < itemDetails.Length; i++)
            {
              if(i != 0)
                    str += "|";
              str += itemDetails[i].Pack();
            }

            str = Common.RemoveUslessSeparator(str, "|");
            _itemDetail = str;
        }

        /// <summary>
        /// The command A62 and version 1.62 come first, then seven fields in fixed order, each
        /// preceded by FS. Empty fields keep their separator so later positions never shift.
        /// </summary>
        internal byte[] Pack()
        {
            string ret = "";

            ret += Common.STX;
            ret += "A62";

            ret += Common.FS;
            ret += "1.62";

            ret += Common.FS;
            ret += _title;

            ret += Common.FS;
            ret += _topdown;

            ret += Common.FS;
            ret += _taxLine;

            ret += Common.FS;
            ret += _totalLine;

            ret += Common.FS;
            ret += _itemDetail;

            ret += Common.FS;
            ret += _lineItemAction;

            ret += Common.FS;
            ret += _itemIndex;

            ret += Common.ETX;

            // The first character is dropped before encoding, so the LRC covers everything from
            // the command code through the end marker.
            byte[] dat = Encoding.GetEncoding("utf-8").GetBytes(ret.Substring(1, ret.Length - 1));
            byte lrc = Common.CreateLrc(dat);

            // The packet is 0x02, then the UTF-8 body, then the LRC byte, so its length is body
            // plus 2. Multibyte text makes the body longer than the character count.
            byte[] pkt = new byte[dat.Length + 2];
            pkt[0] = 0x02;
            Array.Copy(dat, 0, pkt, 1, dat.Length);
            pkt[pkt.Length - 1] = lrc;

            return pkt;
        }
    }
}
