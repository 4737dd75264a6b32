using System;
using System.Text;

namespace POSLink2.FullIntegration
{
    /// <summary>
    /// Get EMV TLV Data
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("76A89644-3FA3-4A3D-8F7D-64D5A39A1EDC")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class GetEmvTlvDataReq : Request
    {
        private string _tlvType;
        private string _tagList;
        #region "Properties"
        /// <summary>
        /// When 0x81 is specified, returns the TLV as a Primitive, When 0x82 is specified, returns the TLV as Constructed
        /// </summary>
        public string TlvType { get => _tlvType; set => _tlvType = value; }
        /// <summary>
        /// Primitive TLV to be retrieved in the following format: TAG1TAG2TAG3TAG4…TAGn.
        /// </summary>
        public string TagList { get => _tagList; set => _tagList = value; }
        #endregion

        /// <summary>
        /// Empty defaults keep both field slots present even when unset.
        /// </summary>
        public GetEmvTlvDataReq()
        {
            _tlvType = "";
            _tagList = "";
        }

        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <returns></returns>
        internal byte[] Pack()
        {
            // The layout is STX, A46, version, TlvType, TagList, ETX, then the LRC. TlvType is
            // sent as the string the caller supplies, not converted to a byte.
            string strMsg = "";

            strMsg += '\u0002';

            strMsg += "A46";
            strMsg += '\u001C';
            strMsg += "1.62";
            strMsg += '\u001C';
            strMsg += _tlvType;
            strMsg += '\u001C';
            strMsg += _tagList;
            strMsg += '\u0003';
            byte[] lrcbuf = Encoding.GetEncoding("utf-8").GetBytes(strMsg.Substring(1, strMsg.Length - 1));

            byte lrc = Common.CreateLrc(lrcbuf);

            // Example: a 20-byte body gives a 22-byte packet, with 0x02 at index 0 and the LRC at
            // index 21.
            byte[] bufArray = new byte[lrcbuf.Length + 2];
            bufArray[0] = 0x02;
            Array.Copy(lrcbuf, 0, bufArray, 1, lrcbuf.Length);
            bufArray[lrcbuf.Length + 1] = lrc;
            return bufArray;
        }
    }
}
