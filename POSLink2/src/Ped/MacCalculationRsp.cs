/*
 * Parses the reply to the MAC calculation request. After cutting three leading and two trailing
 * characters and splitting on FS, positions 2 and 3 give the status, 4 gives the result data and 5
 * gives the KSN.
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
	[Guid("3407A081-4DAC-4E60-896C-D794E6009791")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class MacCalculationRsp : Response
	{

		private string _resultData;
        /// <summary>
        /// MAC
        /// </summary>
		public string ResultData
		{
			get { return _resultData; }
			set { _resultData = value; }
		}

		private string _ksn;
        /// <summary>
        /// Ksn
        /// </summary>
		public string Ksn
		{
			get { return _ksn; }
			set { _ksn = value; }
		}
		public MacCalculationRsp() { }

		internal bool UnPack(byte[] buffer)
		{
            // Decoding is one byte to one character, so the cut offsets count bytes.
            string msg = Encoding.GetEncoding("iso-8859-1").GetString(buffer);
            if (msg.Length < 5) return false;
            msg = msg.Substring(3, msg.Length - 5);
			string[] fields = msg.Split((Char)Control.FS);
			fields = Common.FillStringArray(fields);
            _responseCode = fields[2];
            _responseMessage = fields[3];
			_resultData = fields[4];
			// Position 5 is read even when the reply carries only five fields, which relies on
			// FillStringArray padding the array.
			_ksn = fields[5];
			return true;
		}
		internal override bool UnPackJson(byte[] buffer)
		{
			return false;
		}
	}
}
