/*
 * Holds a report's transaction counts for each card brand as strings, matching the amount class
 * slot for slot: the same twenty brands in the same order. UnPack splits one '='-delimited text on
 * '=', runs the pieces through Common.FillStringArray and copies them into the fields with a
 * moving index. The properties are plain get/set wrappers, so counts are never parsed into numbers
 * here, and a caller reading them must convert them itself.
 */
using System.Runtime.InteropServices;

namespace POSLink2.Report
{
	/// <summary>
	/// The Guid pins the COM class identity and AutoDual exposes the public properties as a dual
	/// interface, so their names and order form part of the COM surface.
	/// </summary>
	[ComVisible(true)]
	[Guid("48BE79A2-07F9-407B-B776-0526322888DB")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class CardTotalCount
	{
		/// <summary>
		/// All twenty fields are null until UnPack or a setter fills them.
		/// </summary>
		private string _visaCount;
		private string _masterCardCount;
		private string _amexCount;
		private string _dinersCount;
		private string _discoverCount;
		private string _jcbCount;
		private string _enRouteCount;
		private string _extendedCount;
		private string _visaFleetCount;
		private string _masterCardFleetCount;
		private string _fleetOneCount;
		private string _fleetwideCount;
		private string _fulemanCount;
		private string _gascardCount;
		private string _voyagerCount;
		private string _wrightExpressCount;
		private string _interacCount;
		private string _cupCount;
		private string _maestroCount;
		private string _sinclairCount;

		public CardTotalCount()
		{
		}

		/// <summary>
		/// Always returns true; a null strTotalCount throws at Split, so callers must pass at least
		/// an empty string.
		/// </summary>
		internal bool UnPack(string strTotalCount)
		{
			string[] responseField;
			int iPos;

			responseField = Common.FillStringArray(strTotalCount.Split(new char[] { '=' }));

			// Position drives the mapping: for "4=2=0", VisaCount becomes "4", MasterCardCount "2"
			// and AmexCount "0", and moving or adding a line reassigns every later brand.
			iPos = 0;

			_visaCount = responseField[iPos++];
			_masterCardCount = responseField[iPos++];
			_amexCount = responseField[iPos++];
			_dinersCount = responseField[iPos++];
			_discoverCount = responseField[iPos++];
			_jcbCount = responseField[iPos++];
			_enRouteCount = responseField[iPos++];
			_extendedCount = responseField[iPos++];
			_visaFleetCount = responseField[iPos++];
			_masterCardFleetCount = responseField[iPos++];
			_fleetOneCount = responseField[iPos++];
			_fleetwideCount = responseField[iPos++];
			_fulemanCount = responseField[iPos++];
			_gascardCount = responseField[iPos++];
			_voyagerCount = responseField[iPos++];
			_wrightExpressCount = responseField[iPos++];
			_interacCount = responseField[iPos++];
			_cupCount = responseField[iPos++];
			_maestroCount = responseField[iPos++];
			// SinclairCount reads index 19, the last one used; any further pieces in the text are
			// dropped.
			_sinclairCount = responseField[iPos++];

			return (true);
		}

		/// <summary>
		/// Setters let a caller replace a count without any check on its format.
		/// </summary>
		public string VisaCount
		{
			get { return _visaCount; }
			set { _visaCount = value; }
		}

		public string MasterCardCount
		{
			get { return _masterCardCount; }
			set { _masterCardCount = value; }
		}

		public string AmexCount
		{
			get { return _amexCount; }
			set { _amexCount = value; }
		}

		public string DinersCount
		{
			get { return _dinersCount; }
			set { _dinersCount = value; }
		}

		public string DiscoverCount
		{
			get { return _discoverCount; }
			set { _discoverCount = value; }
		}

		public string JcbCount
		{
			get { return _jcbCount; }
			set { _jcbCount = value; }
		}

		public string EnRouteCount
		{
			get { return _enRouteCount; }
			set { _enRouteCount = value; }
		}

		public string ExtendedCount
		{
			get { return _extendedCount; }
			set { _extendedCount = value; }
		}

		public string VisaFleetCount
		{
			get { return _visaFleetCount; }
			set { _visaFleetCount = value; }
		}

		public string MasterCardFleetCount
		{
			get { return _masterCardFleetCount; }
			set { _masterCardFleetCount = value; }
		}

		public string FleetOneCount
		{
			get { return _fleetOneCount; }
			set { _fleetOneCount = value; }
		}

		public string FleetwideCount
		{
			get { return _fleetwideCount; }
			set { _fleetwideCount = value; }
		}

		public string FulemanCount
		{
			get { return _fulemanCount; }
			set { _fulemanCount = value; }
		}

		public string GascardCount
		{
			get { return _gascardCount; }
			set { _gascardCount = value; }
		}

		public string VoyagerCount
		{
			get { return _voyagerCount; }
			set { _voyagerCount = value; }
		}

		public string WrightExpressCount
		{
			get { return _wrightExpressCount; }
			set { _wrightExpressCount = value; }
		}

		public string InteracCount
		{
			get { return _interacCount; }
			set { _interacCount = value; }
		}

		public string CupCount
		{
			get { return _cupCount; }
			set { _cupCount = value; }
		}

		public string MaestroCount
		{
			get { return _maestroCount; }
			set { _maestroCount = value; }
		}

		public string SinclairCount
		{
			get { return _sinclairCount; }
			set { _sinclairCount = value; }
		}
	}
}
