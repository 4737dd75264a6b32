/*
 * Holds clerk and shift identifiers and joins them as ClerkID, U+001F, ShiftID. That text and the
 * separator are then passed to Common.RemoveUslessSeparator.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("ABE6E9AF-1DF5-42A4-AE38-193624F5B217")]
    public class CashierReq
    {
        string _clerkID;
        string _shiftID;

		/// <summary>
		/// Constructor of CashierReq
		/// </summary>
        public CashierReq()
        {
            _clerkID = "";
            _shiftID = "";
        }

        /// <summary>
        /// For ClerkID "7" and ShiftID "2", the joined text before cleanup is "7", U+001F, "2"; the
        /// order matters because the string is positional.
        /// </summary>
        internal string MakeCashierRequestInfo()
        {
            string strCashierRequestInfo =
                ClerkID + "\u001F" +
                ShiftID;

            string strRedundantSep = "";
            strRedundantSep += "\u001F";
            return Common.RemoveUslessSeparator(strCashierRequestInfo, strRedundantSep);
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
