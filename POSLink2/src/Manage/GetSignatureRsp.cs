/*
 * Parses a get-signature reply frame into response code, message, two length strings and the
 * signature data. UnPack reads them from fixed split positions 2 to 6; the two lengths stay
 * internal while SignatureData is public. UnPackJson does no parsing.
 */
using System;
using System.Runtime.InteropServices;

namespace POSLink2.Manage
{
    /// <summary> Get Signature </summary>
    [ComVisible(true)]
    [Guid("F13005F1-5ED2-4C33-83C9-FC38042B1C66")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class GetSignatureRsp : Response
    {
        /// <summary>
        /// Signature Data
        /// </summary>
        public string SignatureData
        {
            get { return _signatureData; }
            set { _signatureData = value; }
        }

        /// <summary>
        /// Total length as sent in the reply, kept as text; nothing here converts it or compares it
        /// with SignatureData.
        /// </summary>
        internal string TotalLenth
        {
            get { return _totalLenth; }
            set { _totalLenth = value; }
        }

        internal string ResponseLenth
        {
            get { return _responseLenth; }
            set { _responseLenth = value; }
        }

        private string _signatureData;
        private string _totalLenth;
        private string _responseLenth;
        /// <summary></summary>
        public GetSignatureRsp()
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
            // Positions 4, 5 and 6 hold the total length, this response's length and the signature
            // data, in that order.
            _totalLenth = strArry[4];
            _responseLenth = strArry[5];
            _signatureData = strArry[6];
            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
