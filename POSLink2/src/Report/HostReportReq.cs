/*
 * Packs the Constant.R06 request, with the version as its only field, into a frame led by STX and
 * ending in ETX and an LRC byte.
 */
using System.Text;

namespace POSLink2.Report
{
	internal class HostReportReq : Request
	{
		internal HostReportReq()
		{

		}

		internal byte[] Pack()
		{
			string cmdString = "";

			cmdString += Constant.STX;
			cmdString += Constant.R06;
			cmdString += '\u001C';

			cmdString += Constant.VERSION_NUMBER_162;

			cmdString += Constant.ETX;

			byte[] data = System.Text.Encoding.GetEncoding(ENCODING_UTF8).GetBytes(
					cmdString.Substring(1, cmdString.Length - 1));

			byte lrc = Common.CreateLrc(data);

			// Leaves room for STX before the data and the LRC after it: 10 data bytes make a
			// 12-byte buffer.
			byte[] buffer = new byte[data.Length + 2];

			buffer[0] = (byte)Constant.STX;

			System.Array.Copy(data, 0, buffer, 1, data.Length);

			buffer[data.Length + 1] = lrc;

			return (buffer);
		}
	}
}
