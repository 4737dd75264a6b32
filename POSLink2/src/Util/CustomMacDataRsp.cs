/*
 * Parses a response whose first U+001F field is a '|'-separated data list and whose second field
 * is the Ksn value.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B4868CE0-BE37-40C1-93E1-D652CD139CFD")]
    public class CustomMacDataRsp
    {
        string[] _data;
        string _Ksn;

        public CustomMacDataRsp()
        {

        }
        /// <summary>
        /// For "a|b", U+001F, "k", Data becomes {"a","b"} and Ksn becomes "k". A null or empty
        /// first field sets Data to null rather than to an empty array.
        /// </summary>
        internal bool UnPack(string strCashierInfo)
        {
            string[] strArray = Common.FillStringArray(strCashierInfo.Split('\u001F'));
            if (string.IsNullOrEmpty(strArray[0]))
            {
                _data = null;
            }
            else
            {
                _data = strArray[0].Split('|');
            }
            _Ksn = strArray[1];
            return true;
        }
        public string[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public string Ksn
        {
            get { return _Ksn; }
            set { _Ksn = value; }
        }
    }
}
