/*
 * Parses a reply frame carrying a protocol name and a maximum package size, both kept as text.
 * Unlike the public response types this class is internal and not COM-visible; UnPack reads fields
 * by fixed split position and UnPackJson returns false.
 */
using System;

namespace POSLink2.Manage
{
    internal class GetUpdateFileInfoRsp : Response
    {
        internal string ProtocolName
        {
            get { return _protocolName; }
            set { _protocolName = value; }
        }

        internal string MaxPackageSize
        {
            get { return _maxPackageSize; }
            set { _maxPackageSize = value; }
        }

        private string _protocolName;
        private string _maxPackageSize;
        internal GetUpdateFileInfoRsp()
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
            _protocolName = strArry[4];
            // The size is not parsed as a number here, so an empty or non-numeric field is stored
            // as it arrives.
            _maxPackageSize = strArry[5];
            return true;
        }

        internal override bool UnPackJson(byte[] buffer)
        {
            return false;
        }
    }
}
