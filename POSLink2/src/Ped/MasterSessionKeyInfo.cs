/*
 * Holds one master or session key slot entry. GetPedInfoRsp passes each US-separated TMK, TPK, TAK
 * or TDK entry to Unpack, which splits "slot,kcv" on commas.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Ped
{
    [ComVisible(true)]
    [Guid("AD8C4FC7-867B-4CF6-9911-FC025A708F81")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MasterSessionKeyInfo
    {
        private string _keySlot;
        /// <summary>
        /// Key Slot
        /// </summary>
        public string KeySlot
        {
            get { return _keySlot; }
            set { _keySlot = value; }
        }

        private string _kcv;
        /// <summary>
        /// Key Checking Value. < /br>
        /// - Format ASCII Hexa < /br>
        /// - Length 6 characters
        /// </summary>
        public string Kcv
        {
            get { return _kcv; }
            set { _kcv = value; }
        }

        public MasterSessionKeyInfo() { }

        /// <summary>
        /// Null input returns false and leaves both fields unchanged. An empty string splits into
        /// one empty entry, so KeySlot becomes "". Any text after a second comma is ignored.
        /// </summary>
        internal bool Unpack(string msg)
        {
            if (msg == null) return false;
            string[] fields = msg.Split(',');
            fields = Common.FillStringArray(fields);
            _keySlot = fields[0];
            _kcv = fields[1];
            return true;
        }
    }
}
