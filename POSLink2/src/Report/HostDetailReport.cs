/*
 * Defines the request and reply of a host detail report. HostDetailReportReq turns its enum and
 * string settings into an FS-separated R12 command framed by STX, ETX and an LRC byte, and carries
 * HRef in a US-terminated key=value field built by MakeAdditionalInfo. HostDetailReportRsp decodes
 * the reply as Latin-1, strips the frame, splits it on FS and hands fixed field positions to
 * nested parser objects. It keeps the EDC and transaction types as raw strings, which its
 * properties convert to and from enums on each access.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using POSLink2.Const;

namespace POSLink2.Report
{
	[ComVisible(true)]
	[Guid("1971E788-3F4A-4669-A75D-213637520E7C")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class HostDetailReportReq : Request
	{
		/// <summary>
		/// EdcType and TransactionType are not set in the constructor, so they keep enum value 0
		/// unless a caller assigns them.
		/// </summary>
		private EdcType _edcType;
		private TransType _transactionType;
		private CardType _cardType;
		private string _authCode;
		private string _ecrTransId;
		private string _hRef;

		/// <summary>
		/// String fields start empty and the card type starts at CardType.Empty, so Pack emits
		/// empty fields for anything a caller leaves unset.
		/// </summary>
		public HostDetailReportReq()
		{
			_authCode = "";
			_ecrTransId = "";
			_hRef = "";
			_cardType = CardType.Empty;
		}

		/// <summary>
		/// Field order is command, version, EDC type, transaction type, card type, auth code, ECR
		/// transaction id and additional info, each after an FS. Each enum's numeric value is used
		/// as an index into its Common lookup table, so it must be a valid index there.
		/// </summary>
		internal byte[] Pack()
		{
			string cmdString = "";

			cmdString += Constant.STX;
			cmdString += Constant.R12;
			cmdString += '\u001C';

			//version number
			cmdString += Constant.VERSION_NUMBER_162;
			cmdString += '\u001C';

			//Edc type
			cmdString += Common.EdcType[(int)_edcType];
			cmdString += '\u001C';

			cmdString += Common.TransType[(int)_transactionType];

			//Card Type
			cmdString += '\u001C';
			cmdString += Common.CardType[(int)_cardType];

			//Auth Code
			cmdString += '\u001C';
			cmdString += _authCode;

			//ECRTransID
			cmdString += '\u001C';
			cmdString += _ecrTransId;

			cmdString += '\u001C';
			cmdString += MakeAdditionalInfo();

			// ETX closes the text; the LRC is then computed over the encoded bytes after STX, ETX
			// included, and appended after them.
			cmdString += Constant.ETX;

			byte[] data = System.Text.Encoding.GetEncoding(ENCODING_UTF8).GetBytes(
					cmdString.Substring(1, cmdString.Length - 1));

			byte lrc = Common.CreateLrc(data);

			byte[] buffer = new byte[data.Length + 2];

			buffer[0] = (byte)Constant.STX;

			System.Array.Copy(data, 0, buffer, 1, data.Length);

			buffer[data.Length + 1] = lrc;

			return (buffer);
		}

		/// <summary>
		/// Returns the key=value pairs placed after the last FS. With HRef "A1" the text is
		/// "HREF=A1" plus a US before the separator clean-up; with HRef null or empty, nothing is
		/// added and an empty string is passed on.
		/// </summary>
		private string MakeAdditionalInfo()
		{
			string information = "";

			//HRef
			if (string.IsNullOrEmpty(_hRef) == false)
			{
				information += "HREF=";
				information += _hRef;
				information += Constant.US;
			}

			//Remove the extra separators.
			string separator = "";
			separator += Constant.US;
			information = Common.RemoveUslessSeparator(information, separator);

			return (information);
		}

		public EdcType EdcType
		{
			get { return _edcType; }
			set { _edcType = value; }
		}

		public TransType TransactionType
		{
			get { return _transactionType; }
			set { _transactionType = value; }
		}

		public CardType CardType
		{
			get { return _cardType; }
			set { _cardType = value; }
		}

		public string AuthCode
		{
			get { return _authCode; }
			set { _authCode = value; }
		}

		public string EcrTransId
		{
			get { return _ecrTransId; }
			set { _ecrTransId = value; }
		}

		public string HRef
		{
			get { return _hRef; }
			set { _hRef = value; }
		}
	}
}

namespace POSLink2.Report
{
	[ComVisible(true)]
	[Guid("05B6B9D5-620C-4D53-9CE0-12CCCF6C00D9")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class HostDetailReportRsp : Response
	{
		/// <summary>
		/// Nested parsers are created in the constructor, so UnPack fills them in place and the
		/// properties return non-null objects until a caller replaces them.
		/// </summary>
		private global::POSLink2.Util.HostRsp _hostInformation;

		/// <summary>
		/// Raw type texts from the reply; the enum properties below convert them on every get and
		/// set.
		/// </summary>
		private string _edcType;
		private string _transactionType;
		private string _originalTransactionType;

		private global::POSLink2.Util.AmountRsp _amountInformation;
		private global::POSLink2.Util.AccountRsp _accountInformation;
		private global::POSLink2.Util.TraceRsp _traceInformation;
		private global::POSLink2.Util.CashierRsp _cashierInformation;
		private global::POSLink2.Util.CommercialRsp _commercialInformation;
		private global::POSLink2.Util.CheckRsp _checkInformation;

		private global::POSLink2.Util.TorRsp _torInformation;
		private global::POSLink2.Util.AvsRsp _avsInformation;

		private global::POSLink2.Util.MotoECommerceRsp _motoECommerceInformation;

		public HostDetailReportRsp()
		{
			_hostInformation = new global::POSLink2.Util.HostRsp();
			_amountInformation = new global::POSLink2.Util.AmountRsp();
			_accountInformation = new global::POSLink2.Util.AccountRsp();
			_traceInformation = new global::POSLink2.Util.TraceRsp();
			_cashierInformation = new global::POSLink2.Util.CashierRsp();
			_commercialInformation = new global::POSLink2.Util.CommercialRsp();
			_checkInformation = new global::POSLink2.Util.CheckRsp();

			_torInformation = new global::POSLink2.Util.TorRsp();
			_avsInformation = new global::POSLink2.Util.AvsRsp();

			_motoECommerceInformation = new global::POSLink2.Util.MotoECommerceRsp();
		}

		/// <summary>
		/// Returns false without touching any field for replies under five characters; otherwise
		/// returns true. After the first three and last two characters are cut, indexes 2 and 3
		/// hold the code and message, 4 the host data, and 5 to 13 the types and nested groups.
		/// </summary>
		internal bool UnPack(byte[] buffer)
		{
			string strResponse = System.Text.Encoding.GetEncoding(Common.LATIN1).GetString(buffer);
			if (strResponse.Length < 5)
			{
				return (false);
			}

			strResponse = strResponse.Substring(3, strResponse.Length - 5);

			string[] responseField = Common.FillStringArray(strResponse.Split(new char[] { '\u001C' }));

			_responseCode = responseField[2];
			_responseMessage = responseField[3];
			_hostInformation.UnPack(responseField[4]);

			_edcType = responseField[5];
			_transactionType = responseField[6];
			_originalTransactionType = responseField[7];

			_amountInformation.UnPack(responseField[8]);
			_accountInformation.UnPack(responseField[9]);
			_traceInformation.UnPack(responseField[10]);
			_cashierInformation.UnPack(responseField[11]);
			_commercialInformation.UnPack(responseField[12]);
			// Index 14 is not read; the TOR, AVS and MOTO/e-commerce data come from indexes 15, 16
			// and 17.
			_checkInformation.UnPack(responseField[13]);

			//TOR
			_torInformation.UnPack(responseField[15]);

			//AVS
			_avsInformation.UnPack(responseField[16]);

			//MOTO E-Commerce
			_motoECommerceInformation.UnPack(responseField[17]);

			return (true);
		}

		internal override bool UnPackJson(byte[] buffer)
		{
			return (false);
		}

		public global::POSLink2.Util.HostRsp HostInformation
		{
			get { return _hostInformation; }
			set { _hostInformation = value; }
		}

		/// <summary>
		/// Each read parses the stored text again, and a set stores the text form, so the reply's
		/// own text is kept until a setter replaces it.
		/// </summary>
		public global::POSLink2.Const.EdcType EdcType
		{
			get { return Common.ParseStringToEdcType(_edcType); }
			set { _edcType = Common.ParseEdcTypeToString(value); }
		}

		public global::POSLink2.Const.TransType TransactionType
		{
			get { return Common.ParseStringToTransType(_transactionType); }
			set { _transactionType = Common.ParseTransTypeToString(value); }
		}

		/// <summary>
		/// Holds the original transaction's type from field 7, converted the same way as
		/// TransactionType.
		/// </summary>
		public global::POSLink2.Const.TransType OriginalTransactionType
		{
			get { return Common.ParseStringToTransType(_originalTransactionType); }
			set { _originalTransactionType = Common.ParseTransTypeToString(value); }
		}

		public global::POSLink2.Util.AmountRsp AmountInformation
		{
			get { return _amountInformation; }
			set { _amountInformation = value; }
		}

		public global::POSLink2.Util.AccountRsp AccountInformation
		{
			get { return _accountInformation; }
			set { _accountInformation = value; }
		}

		public global::POSLink2.Util.TraceRsp TraceInformation
		{
			get { return _traceInformation; }
			set { _traceInformation = value; }
		}

		public global::POSLink2.Util.CashierRsp CashierInformation
		{
			get { return _cashierInformation; }
			set { _cashierInformation = value; }
		}

		public global::POSLink2.Util.CommercialRsp CommercialInformation
		{
			get { return _commercialInformation; }
			set { _commercialInformation = value; }
		}

		public global::POSLink2.Util.CheckRsp CheckInformation
		{
			get { return _checkInformation; }
			set { _checkInformation = value; }
		}

		public global::POSLink2.Util.TorRsp TorInformation
		{
			get { return _torInformation; }
			set { _torInformation = value; }
		}

		public global::POSLink2.Util.AvsRsp AvsInformation
		{
			get { return _avsInformation; }
			set { _avsInformation = value; }
		}

		public global::POSLink2.Util.MotoECommerceRsp MotoECommerceInformation
		{
			get { return _motoECommerceInformation; }
			set { _motoECommerceInformation = value; }
		}
	}
}
