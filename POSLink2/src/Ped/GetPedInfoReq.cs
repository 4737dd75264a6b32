/*
 * Builds the framed request that asks the terminal for PED key information. The caller sets
 * KeyType and KeySlot, and Pack writes them after a fixed command code and fixed text, separated
 * by FS. It then wraps the text as STX, body, ETX and a trailing check byte.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Ped
{
    [ComVisible(true)]
    [Guid("932921DE-48F9-42F2-A9CC-8E0A3BE64BF2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetPedInfoReq : Request
    {
        private string _keyType;
        /// <summary>
        /// Key Type
        /// </summary>
        public string KeyType
        {
            get { return _keyType; }
            set { _keyType = value; }
        }

        private string _keySlot;
        /// <summary>
        /// KeySlot List, value range:000-127. Multiple key slots are separated with colon ":",For example: "000:002:007”
        /// </summary>
        public string KeySlot
        {
            get { return _keySlot; }
            set { _keySlot = value; }
        }

        /// <summary>
        /// Both fields start empty, so an unset value is packed as an empty field and the positions
        /// of later fields do not shift.
        /// </summary>
        public GetPedInfoReq()
        {
            _keyType = "";
            _keySlot = "";
        }

        internal byte[] Pack()
        {
            string pack1 = "";
            pack1 += (Char)Control.STX;
            pack1 += "A86";
            pack1 += (Char)Control.FS;
            pack1 += "1.62";
            pack1 += (Char)Control.FS;
            pack1 += _keyType;
            pack1 += (Char)Control.FS;
            pack1 += _keySlot;
            pack1 += (Char)Control.ETX;
            // The leading STX is cut off before encoding, so the check byte covers only the text
            // after it, ETX included. With both fields empty the text is 12 characters, buffer is
            // 11 bytes and the frame is 13. With KeySlot "000:002:007" the frame is 24 bytes.
            byte[] buffer = Encoding.GetEncoding("utf-8").GetBytes(pack1.Substring(1, pack1.Length - 1));
            byte lrc = Common.CreateLrc(buffer);
            byte[] buff = new byte[buffer.Length + 2];
            buff[0] = (Byte)Control.STX;
            Array.Copy(buffer, 0, buff, 1, buffer.Length);
            buff[buffer.Length + 1] = lrc;
            return buff;
        }
    }
}
