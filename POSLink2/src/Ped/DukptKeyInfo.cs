/*
 * Holds one DUKPT key slot entry read back from the terminal. GetPedInfoRsp splits its DUKPT and
 * AES DUKPT fields into entries and passes each one to Unpack, which fills the slot, KSN and KCV
 * from a comma-separated string.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Ped
{
    [ComVisible(true)]
    [Guid("7CB91A6B-F3B7-47DF-9494-41096DD5D28F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class DukptKeyInfo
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

        private string _ksn;
        /// <summary>
        /// Ksn of this slot
        /// </summary>
        public string Ksn
        {
            get { return _ksn; }
            set { _ksn = value; }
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

        public DukptKeyInfo() { }

        /// <summary>
        /// Reads "slot,ksn,kcv" by position. Null input returns false and leaves the fields as they
        /// were, and any text after a third comma is ignored. Indexes 1 and 2 are read even when
        /// the text has fewer commas, so this relies on Common.FillStringArray returning at least
        /// three entries.
        /// </summary>
        internal bool Unpack(string msg)
        {
            if (msg == null) return false;
            string[] fields = msg.Split(',');
            fields = Common.FillStringArray(fields);
            _keySlot = fields[0];
            _ksn = fields[1];
            _kcv = fields[2];
            return true;
        }
    }
}
