/*
 * Holds a report's amount totals for each card brand as strings, filled by UnPack from one
 * '='-separated text. UnPack splits the text, passes the parts through Common.FillStringArray,
 * then assigns twenty fields strictly by position, so the order of the assignments is the field
 * order of the text. Each public property only reads or writes its backing field, with no parsing
 * or validation, so values stay in whatever form the text carried.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Report
{
	/// <summary>
	/// The fixed Guid keeps the COM class identity stable, and AutoDual builds the COM class
	/// interface from the public members, so renaming or reordering properties changes what COM
	/// clients see.
	/// </summary>
	[ComVisible(true)]
	[Guid("1469AC22-E83A-4617-93B8-E7C2C8CFF643")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class CardTotalAmount
	{
		/// <summary>
		/// Every field starts as null and stays null until UnPack runs or a setter assigns it.
		/// </summary>
		private string _visaAmount;
		private string _masterCardAmount;
		private string _amexAmount;
		private string _dinersAmount;
		private string _discoverAmount;
		private string _jcbAmount;
		private string _enRouteAmount;
		private string _extendedAmount;
		private string _visaFleetAmount;
		private string _masterCardFleetAmount;
		private string _fleetOneAmount;
		private string _fleetwideAmount;
		private string _fulemanAmount;
		private string _gascardAmount;
		private string _voyagerAmount;
		private string _wrightExpressAmount;
		private string _interacAmount;
		private string _cupAmount;
		private string _maestroAmount;
		private string _sinclairAmount;

		public CardTotalAmount()
		{
		}

		/// <summary>
		/// Returns true on every path; the text must not be null, since Split is called on it
		/// directly.
		/// </summary>
		internal bool UnPack(string strTotalAmount)
		{
			string[] responseField;
			int iPos;

			responseField = Common.FillStringArray(strTotalAmount.Split(new char[] { '=' }));

			// iPos walks the array once and each assignment takes the next slot, so for
			// "5.00=3.00=1.00" Visa gets "5.00", MasterCard "3.00" and Amex "1.00"; inserting a
			// line here shifts every field below it.
			iPos = 0;

			_visaAmount = responseField[iPos++];
			_masterCardAmount = responseField[iPos++];
			_amexAmount = responseField[iPos++];
			_dinersAmount = responseField[iPos++];
			_discoverAmount = responseField[iPos++];
			_jcbAmount = responseField[iPos++];
			_enRouteAmount = responseField[iPos++];
			_extendedAmount = responseField[iPos++];
			_visaFleetAmount = responseField[iPos++];
			_masterCardFleetAmount = responseField[iPos++];
			_fleetOneAmount = responseField[iPos++];
			_fleetwideAmount = responseField[iPos++];
			_fulemanAmount = responseField[iPos++];
			_gascardAmount = responseField[iPos++];
			_voyagerAmount = responseField[iPos++];
			_wrightExpressAmount = responseField[iPos++];
			_interacAmount = responseField[iPos++];
			_cupAmount = responseField[iPos++];
			_maestroAmount = responseField[iPos++];
			// Sinclair is the twentieth and last slot read; any parts past index 19 are ignored.
			_sinclairAmount = responseField[iPos++];

			return (true);
		}

		public string VisaAmount
		{
			get { return _visaAmount; }
			set { _visaAmount = value; }
		}

		public string MasterCardAmount
		{
			get { return _masterCardAmount; }
			set { _masterCardAmount = value; }
		}

		public string AmexAmount
		{
			get { return _amexAmount; }
			set { _amexAmount = value; }
		}

		public string DinersAmount
		{
			get { return _dinersAmount; }
			set { _dinersAmount = value; }
		}

		public string DiscoverAmount
		{
			get { return _discoverAmount; }
			set { _discoverAmount = value; }
		}

		public string JcbAmount
		{
			get { return _jcbAmount; }
			set { _jcbAmount = value; }
		}

		public string EnRouteAmount
		{
			get { return _enRouteAmount; }
			set { _enRouteAmount = value; }
		}

		public string ExtendedAmount
		{
			get { return _extendedAmount; }
			set { _extendedAmount = value; }
		}

		public string VisaFleetAmount
		{
			get { return _visaFleetAmount; }
			set { _visaFleetAmount = value; }
		}

		public string MasterCardFleetAmount
		{
			get { return _masterCardFleetAmount; }
			set { _masterCardFleetAmount = value; }
		}

		public string FleetOneAmount
		{
			get { return _fleetOneAmount; }
			set { _fleetOneAmount = value; }
		}

		public string FleetwideAmount
		{
			get { return _fleetwideAmount; }
			set { _fleetwideAmount = value; }
		}

		public string FulemanAmount
		{
			get { return _fulemanAmount; }
			set { _fulemanAmount = value; }
		}

		public string GascardAmount
		{
			get { return _gascardAmount; }
			set { _gascardAmount = value; }
		}

		public string VoyagerAmount
		{
			get { return _voyagerAmount; }
			set { _voyagerAmount = value; }
		}

		public string WrightExpressAmount
		{
			get { return _wrightExpressAmount; }
			set { _wrightExpressAmount = value; }
		}

		public string InteracAmount
		{
			get { return _interacAmount; }
			set { _interacAmount = value; }
		}

		public string CupAmount
		{
			get { return _cupAmount; }
			set { _cupAmount = value; }
		}

		public string MaestroAmount
		{
			get { return _maestroAmount; }
			set { _maestroAmount = value; }
		}

		public string SinclairAmount
		{
			get { return _sinclairAmount; }
			set { _sinclairAmount = value; }
		}
	}
}
