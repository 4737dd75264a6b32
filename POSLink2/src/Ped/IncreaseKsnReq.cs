/*
 * Builds the framed request that asks the terminal to advance the KSN of a key slot. Pack writes a
 * fixed command code, fixed text, KeyType and KeySlot separated by FS, then frames them with STX
 * and ETX. It appends a check byte computed over everything after STX.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Ped
{
    [ComVisible(true)]
    [Guid("6DBFA893-D302-4094-8AD1-7BF1700FAF93")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class IncreaseKsnReq : Request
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
        /// Applies to only DUKPT keyslot.
        /// </summary>
        public string KeySlot
        {
            get { return _keySlot; }
            set { _keySlot = value; }
        }

        /// <summary>
        /// Empty defaults keep the field count in the frame fixed when a value is left unset.
        /// </summary>
        public IncreaseKsnReq() 
        {
            _keyType = "";
            _keySlot = "";
        }

        internal byte[] Pack()
        {
            string pack1 = "";
            pack1 += (Char)Control.STX;
            pack1 += "A88";
            pack1 += (Char)Control.FS;
            pack1 += "1.62";
            pack1 += (Char)Control.FS;
            pack1 += _keyType;
            pack1 += (Char)Control.FS;
            pack1 += _keySlot;
            pack1 += (Char)Control.ETX;
            // UTF-8 encoding means a non-ASCII character adds more than one byte, and the frame
            // size follows the byte count. With both fields empty, buffer is 11 bytes and the
            // frame is 13.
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
