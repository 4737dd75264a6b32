/*
 * Holds address-verification request values and joins ZipCode, Address and Address2, in that
 * order, with U+001F into one positional string. That string is passed, with the separator, to
 * Common.RemoveUslessSeparator.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8901E461-5765-4EE8-813B-DE0D7336142F")]
    public class AvsReq
    {
        string _zipCode;
        string _address;
        string _address2;

        public AvsReq()
        {
            _zipCode = "";
            _address = "";
            _address2 = "";
        }

        /// <summary>
        /// Reads through the properties, so a value set to null becomes an empty field in the
        /// concatenation; the constructor starts all three as "".
        /// </summary>
        internal string MakeAvsRequestInfo()
        {
            string strAvsInfo =
                ZipCode + "\u001F" +
                Address + "\u001F" +
                Address2;

            string strRedundantSep = "";
            strRedundantSep += "\u001F";
            return Common.RemoveUslessSeparator(strAvsInfo, strRedundantSep);
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string Address2
        {
            get { return _address2; }
            set { _address2 = value; }
        }
    }
}
