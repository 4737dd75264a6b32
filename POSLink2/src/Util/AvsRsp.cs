/*
 * Receives an address-verification response string and splits it on U+001F into five positional
 * values: approval code, message, zip code and two address lines.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Util
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D05FC8B3-9A1A-4FF4-8F6C-82F31C821F94")]
    public class AvsRsp
    {
        string _avsApprovalCode;
        string _avsMessage;
        string _zipCode;
        string _address1;
        string _address2;
        /// <summary>
        /// Fields stay null until UnPack runs.
        /// </summary>
        public AvsRsp()
        {

        }
        /// <summary>
        /// strAvsInfo must be non-null because Split is called on it directly. Indexes 0 through 4
        /// rely on the array from Common.FillStringArray holding at least five entries, and the
        /// method returns true whenever it reaches the end.
        /// </summary>
        internal bool UnPack(string strAvsInfo)
        {
            string[] strArray = Common.FillStringArray(strAvsInfo.Split('\u001F'));
            _avsApprovalCode= strArray[0];
            _avsMessage = strArray[1];
            _zipCode = strArray[2];
            _address1 = strArray[3];
            _address2 = strArray[4];
            return true;
        }

        public string AvsApprovalCode
        {
            get { return _avsApprovalCode; }
            set { _avsApprovalCode = value; }
        }

        public string AvsMessage
        {
            get { return _avsMessage; }
            set { _avsMessage = value; }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }

        public string Address1
        {
            get { return _address1; }
            set { _address1 = value; }
        }

        public string Address2
        {
            get { return _address2; }
            set { _address2 = value; }
        }
    }
}
