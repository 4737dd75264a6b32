/*
 * Parses a get-variable reply frame into five variable values and multi-merchant data. UnPack
 * decodes the bytes as ISO-8859-1, trims the framing, splits on FS and assigns fields by fixed
 * position. The additional-info field is handed to AdditionalInfoRspSplit, and its MultiMerchant
 * result replaces this object's. UnPackJson does no parsing and returns false.
 */
using System;
using System.Runtime.InteropServices;
using POSLink2.Util;

namespace POSLink2.Manage
{
    /// <summary> Get Variable </summary>
    [ComVisible(true)]
    [Guid("72B7E1BC-E1E4-4549-A410-644F5FA0EF51")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetVariableRsp : Response
    {
        /// <summary>
        /// Returns the value of the Variable Name
        /// </summary>
        public string VariableValue1
        {
            get { return _variableValue1; }
            set { _variableValue1 = value; }
        }

        /// <summary>
        /// Returns the value of the Variable Name
        /// </summary>
        public string VariableValue2
        {
            get { return _variableValue2; }
            set { _variableValue2 = value; }
        }

        /// <summary>
        /// Returns the value of the Variable Name
        /// </summary>
        public string VariableValue3
        {
            get { return _variableValue3; }
            set { _variableValue3 = value; }
        }

        /// <summary>
        /// Returns the value of the Variable Name
        /// </summary>
        public string VariableValue4
        {
            get { return _variableValue4; }
            set { _variableValue4 = value; }
        }

        /// <summary>
        /// Returns the value of the Variable Name
        /// </summary>
        public string VariableValue5
        {
            get { return _variableValue5; }
            set { _variableValue5 = value; }
        }

        /// <summary>
        /// Multi-Merchant
        /// </summary>
        public MultiMerchant MultiMerchant
        {
            get { return _multiMerchant; }
            set { _multiMerchant = value; }
        }

        private string _variableValue1;
        private string _variableValue2;
        private string _variableValue3;
        private string _variableValue4;
        private string _variableValue5;
        /// <summary>
        /// Starts null and changes only through UnPack or the public setter.
        /// </summary>
        private MultiMerchant _multiMerchant;
        /// <summary></summary>
        public GetVariableRsp()
        {
        }

        internal bool UnPack(byte[] buffer)
        {
            string str = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (str.Length < 5) return false;
            str = str.Substring(3, str.Length - 5);
            string[] strArry = str.Split(new[] { '\u001C' });
            strArry = Common.FillStringArray(strArry);
            _responseCode = strArry[2];
            _responseMessage = strArry[3];
            // Slots 0 and 1 are not read; the response code sits at slot 2, the message at slot 3,
            // and values 1 to 5 occupy slots 4 to 8.
            _variableValue1 = strArry[4];
            _variableValue2 = strArry[5];
            _variableValue3 = strArry[6];
            _variableValue4 = strArry[7];
            _variableValue5 = strArry[8];
            // The whole additional-info field at slot 9 goes to AdditionalInfoRspSplit.Unpack, and
            // only its MultiMerchant result is kept; whatever that property returns overwrites
            // _multiMerchant.
            var add = new AdditionalInfoRspSplit();
            add.Unpack(strArry[9]);
            _multiMerchant = add.MultiMerchant;
            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
