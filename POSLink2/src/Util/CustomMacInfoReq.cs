/*
 * Builds a custom MAC request string from key type, work mode, key slot and a data list. The three
 * scalars and the '|'-joined data are joined with U+001F, then passed with that separator to
 * Common.RemoveUslessSeparator.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7A42A385-044F-4998-9FC2-775D5B65072B")]
    public class CustomMacInfoReq
    {
        /// <summary>
        /// No constructor sets these, so unset strings and Data are null; concatenation turns the
        /// null strings into empty fields.
        /// </summary>
        string _keyType;
        string _workMode;
        string _keySlot;
        string[] _data;

        internal string MakeCustomMacInfo()
        {
            string strCustomMacInfo = _keyType + "\u001F" +
                    _workMode + "\u001F" +
                    _keySlot + "\u001F" + 
                    MakeCustomMacInfoData();

            string strRedundantSep = "";
            strRedundantSep += "\u001F";
            return Common.RemoveUslessSeparator(strCustomMacInfo, strRedundantSep);
        }

        /// <summary>
        /// A null or empty array gives ""; otherwise string.Join is used, so {"x","y"} gives "x|y".
        /// </summary>
        string MakeCustomMacInfoData()
        {
            string strCustomMacInfoData = "";

            if (_data != null && _data.Length != 0)
            {
                strCustomMacInfoData = string.Join("|", _data);
            }

            return strCustomMacInfoData;
        }

        public string KeyType
        {
            get { return _keyType; }
            set { _keyType = value; }
        }

        public string WorkMode
        {
            get { return _workMode; }
            set { _workMode = value; }
        }

        public string KeySlot
        {
            get { return _keySlot; }
            set { _keySlot = value; }
        }

        public string[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
