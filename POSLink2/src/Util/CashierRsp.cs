/*
 * Splits a cashier response string on U+001F and stores the first value as the clerk ID and the
 * second as the shift ID.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("44C8CEDB-9756-4D11-9DC7-E60DCBCDD1E3")]
    public class CashierRsp
    {
        string _clerkID;
        string _shiftID;

        public CashierRsp()
        {

        }
        /// <summary>
        /// The input must be non-null, and indexes 0 and 1 rely on Common.FillStringArray returning
        /// at least two entries; the result is true whenever it returns.
        /// </summary>
        internal bool UnPack(string strCashierInfo)
        {
            string[] strArray = Common.FillStringArray(strCashierInfo.Split('\u001F'));
            _clerkID = strArray[0];
            _shiftID = strArray[1];
            return true;
        }

        public string ClerkID
        {
            get { return _clerkID; }
            set { _clerkID = value; }
        }

        public string ShiftID
        {
            get { return _shiftID; }
            set { _shiftID = value; }
        }
    }
}
