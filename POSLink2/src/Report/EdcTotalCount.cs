/*
 * Stores a report's seven transaction counts, one for each payment group, as unparsed strings.
 * UnPack copies them from fixed positions 0 to 6 of an '='-split text after
 * Common.FillStringArray, and the properties are plain accessors.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Report
{
	[ComVisible(true)]
	[Guid("190CDB37-FB64-49A6-A6E3-9664F03BA636")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class EdcTotalCount
	{
		private string _creditCount;
		private string _debitCount;
		private string _ebtCount;
		private string _gfitCount;
		private string _loyaltyCount;
		private string _cashCount;
		private string _checkCount;

		public EdcTotalCount()
		{
		}

		/// <summary>
		/// Returns true on every path and throws if response is null. For "12=3=0", CreditCount
		/// becomes "12", DebitCount "3" and EbtCount "0".
		/// </summary>
		internal bool UnPack(string response)
		{
			string[] responseField = response.Split(new char[] { '=' });

			responseField = Common.FillStringArray(responseField);

			_creditCount = responseField[0];
			_debitCount = responseField[1];
			_ebtCount = responseField[2];
			_gfitCount = responseField[3];
			_loyaltyCount = responseField[4];
			_cashCount = responseField[5];
			// Index 6 is the last one read; the fields keep the positional order of the text.
			_checkCount = responseField[6];

			return (true);
		}

		public string CreditCount
		{
			get { return _creditCount; }
			set { _creditCount = value; }
		}

		public string DebitCount
		{
			get { return _debitCount; }
			set { _debitCount = value; }
		}

		public string EbtCount
		{
			get { return _ebtCount; }
			set { _ebtCount = value; }
		}

		public string GfitCount
		{
			get { return _gfitCount; }
			set { _gfitCount = value; }
		}

		public string LoyaltyCount
		{
			get { return _loyaltyCount; }
			set { _loyaltyCount = value; }
		}

		public string CashCount
		{
			get { return _cashCount; }
			set { _cashCount = value; }
		}

		public string CheckCount
		{
			get { return _checkCount; }
			set { _checkCount = value; }
		}
	}
}
