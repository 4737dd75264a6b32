/*
 * Parses a report reply into a response code, a message, count and amount totals, a time stamp and
 * a batch number. UnPack decodes the bytes as Latin-1, trims the frame, splits on FS and hands
 * fields 4 and 5 to the nested total objects.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace POSLink2.Report
{
	[ComVisible(true)]
	[Guid("D20ADADF-A265-4BC2-BDD4-194CF0A47102")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class HistoryReportRsp : Response
	{
		private EdcTotalCount _edcTotalCount;
		private EdcTotalAmount _edcTotalAmount;
		private string _timeStamp;
		private string _batchNumber;

		/// <summary>
		/// The nested totals are created here so that UnPack can fill them in place and the
		/// properties return objects until a caller replaces them.
		/// </summary>
		public HistoryReportRsp()
		{
			_edcTotalCount = new EdcTotalCount();
			_edcTotalAmount = new EdcTotalAmount();
		}

		internal bool UnPack(byte[] buffer)
		{
			string strResponse = System.Text.Encoding.GetEncoding(Common.LATIN1).GetString(buffer);
			if (strResponse.Length < 5)
			{
				return false;
			}

			// Drops the first three and last two characters, so a 20-character reply keeps
			// characters 3 to 17.
			strResponse = strResponse.Substring(3, strResponse.Length - 5);

			string[] responseField = Common.FillStringArray(strResponse.Split(new char[] { '\u001C' }));

			_responseCode = responseField[2];
			_responseMessage = responseField[3];
			_edcTotalCount.UnPack(responseField[4]);
			_edcTotalAmount.UnPack(responseField[5]);
			_timeStamp = responseField[6];
			_batchNumber = responseField[7];

			return (true);
		}

		internal override bool UnPackJson(byte[] buffer)
		{
			return (false);
		}

		public EdcTotalCount EdcTotalCount
		{
			get { return _edcTotalCount; }
			set { _edcTotalCount = value; }
		}

		public EdcTotalAmount EdcTotalAmount
		{
			get { return _edcTotalAmount; }
			set { _edcTotalAmount = value; }
		}

		public string TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}

		public string BatchNumber
		{
			get { return _batchNumber; }
			set { _batchNumber = value; }
		}
	}
}
