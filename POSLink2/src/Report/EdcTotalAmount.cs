/*
 * Holds seven report amount totals as strings, one for each payment group named by the properties.
 * UnPack reads them from one '='-separated text at fixed indexes 0 to 6 after
 * Common.FillStringArray.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Report
{
	[ComVisible(true)]
	[Guid("CBAFF1FE-2149-41A2-94B9-5BFC6CD068C7")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class EdcTotalAmount
	{
		private string _creditAmount;
		private string _debitAmount;
		private string _ebtAmount;
		private string _gfitAmount;
		private string _loyaltyAmount;
		private string _cashAmount;
		private string _checkAmount;

		public EdcTotalAmount()
		{
		}

		/// <summary>
		/// Always returns true; response must not be null. Unlike the card-brand classes it uses
		/// literal indexes, so for "9.99=1.50" CreditAmount gets "9.99" and DebitAmount gets
		/// "1.50".
		/// </summary>
		internal bool UnPack(string response)
		{
			string[] responseField = response.Split(new char[] { '=' });

			responseField = Common.FillStringArray(responseField);

			_creditAmount = responseField[0];
			_debitAmount = responseField[1];
			_ebtAmount = responseField[2];
			_gfitAmount = responseField[3];
			_loyaltyAmount = responseField[4];
			_cashAmount = responseField[5];
			// CheckAmount takes index 6; anything after the seventh piece is not read.
			_checkAmount = responseField[6];

			return (true);
		}

		public string CreditAmount
		{
			get { return _creditAmount; }
			set { _creditAmount = value; }
		}

		public string DebitAmount
		{
			get { return _debitAmount; }
			set { _debitAmount = value; }
		}

		public string EbtAmount
		{
			get { return _ebtAmount; }
			set { _ebtAmount = value; }
		}

		public string GfitAmount
		{
			get { return _gfitAmount; }
			set { _gfitAmount = value; }
		}

		public string LoyaltyAmount
		{
			get { return _loyaltyAmount; }
			set { _loyaltyAmount = value; }
		}

		public string CashAmount
		{
			get { return _cashAmount; }
			set { _cashAmount = value; }
		}

		public string CheckAmount
		{
			get { return _checkAmount; }
			set { _checkAmount = value; }
		}
	}
}
