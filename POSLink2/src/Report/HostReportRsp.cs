/*
 * Parses a host report reply: after Latin-1 decoding and frame trimming, FS-split fields 2 to 7
 * give the response code and message, a line number, the report lines, the report type and a time
 * stamp.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace POSLink2.Report
{
	[ComVisible(true)]
	[Guid("AD3712DF-C766-4F3D-BC08-C373BDAD75AE")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class HostReportRsp : Response
	{
		private string _lineNumber;
		private string[] _linesMessage;
		private string _reportType;
		private string _timeStamp;

		public HostReportRsp()
		{
		}

		internal bool UnPack(byte[] buffer)
		{
			string strResponse = System.Text.Encoding.GetEncoding(Common.LATIN1).GetString(buffer);
			// Replies under five characters return false and leave every field unchanged.
			if (strResponse.Length < 5)
			{
				return false;
			}

			strResponse = strResponse.Substring(3, strResponse.Length - 5);

			string[] responseField = Common.FillStringArray(strResponse.Split(new char[] { '\u001C' }));

			_responseCode = responseField[2];
			_responseMessage = responseField[3];
			_lineNumber = responseField[4];
			// Lines are separated by US inside field 5; an empty field still yields a one-element
			// array holding an empty string.
			_linesMessage = responseField[5].Split(new char[] { Constant.US });
			_reportType = responseField[6];
			_timeStamp = responseField[7];

			return (true);
		}

		internal override bool UnPackJson(byte[] buffer)
		{
			return (false);
		}

		public string LineNumber
		{
			get { return _lineNumber; }
			set { _lineNumber = value; }
		}

		public string[] LinesMessage
		{
			get { return _linesMessage; }
			set { _linesMessage = value; }
		}

		public string ReportType
		{
			get { return _reportType; }
			set { _reportType = value; }
		}

		public string TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}
	}
}
