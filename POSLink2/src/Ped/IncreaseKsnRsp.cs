/*
 * Reads the terminal's reply to the KSN increase request. UnPack cuts three leading and two
 * trailing characters and splits the rest on FS. It takes the status from positions 2 and 3 and
 * the KSN from position 4.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace POSLink2.Ped
{
	/**
	 *  Pad rsp
	 */
	[ComVisible(true)]
	[Guid("CF3263A9-D7A7-4ACF-AFB2-2D15C47FDB9B")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class IncreaseKsnRsp : Response
	{

		private string _ksn;
        /// <summary>
        /// Ksn
        /// </summary>
		public string Ksn
		{
			get { return _ksn; }
			set { _ksn = value; }
		}

        public IncreaseKsnRsp() { }

		internal bool UnPack(byte[] buffer)
		{
            string msg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            // A reply shorter than five characters returns false, and Ksn and the status stay
            // unchanged.
            if (msg.Length < 5) return false;
            msg = msg.Substring(3, msg.Length - 5);
            string[] fields = msg.Split((char)Control.FS);
            fields = Common.FillStringArray(fields);
            _responseCode = fields[2];
            _responseMessage = fields[3];
            _ksn = fields[4];
			return true;
		}
		internal override bool UnPackJson(byte[] buffer)
		{
			return false;
		}
	}
}
