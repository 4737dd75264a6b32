/*
 * Runs payment transactions on a Terminal, with one public method for each transaction kind, all
 * following the same pattern. Each method creates an empty response, then either queues the packed
 * request on the terminal's multi-command list and returns null, or sends it alone through the
 * terminal's Communication.DoProcess. In the second case it unpacks the first reply when the
 * result reports ERROR_OK. The response stays empty whenever the request is queued or the exchange
 * fails.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;

using POSLink2.Const;
using POSLink2.Report;

namespace POSLink2.Transaction
{
	[ComVisible(true)]
	[Guid("1233EC4E-CDD1-4FBB-930A-BED619B7B95F")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Transaction
	{
		/// <summary>
		/// The terminal supplies the multi-command flag, the list of queued requests and the
		/// communication object used by every method.
		/// </summary>
		private Terminal _terminal;

		/// <summary>
		/// The constructor is internal, so code outside the library cannot construct instances
		/// directly.
		/// </summary>
		internal Transaction(Terminal terminal)
		{
			_terminal = terminal;
		}

		/// <summary>
		/// Returns null, not an ExecutionResult, when the terminal is in multi-command mode, so
		/// callers must check for null before reading the error code.
		/// </summary>
		public ExecutionResult DoCredit(DoCreditReq request, out DoCreditRsp response)
		{
			// Assigned first so the out parameter is set on every path, including the queued one.
			response = new DoCreditRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				// The request is only packed here; no exchange happens in this call.
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			// Only the first reply in responseList is parsed, and only on success; on any other
			// error code, response stays the freshly created empty object.
			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}

		/// <summary>
		/// Same flow as DoCredit; DoEbt, DoGift, DoLoyalty, DoCash and DoCheck below repeat it,
		/// with only the request and reply types changed.
		/// </summary>
		public ExecutionResult DoDebit(DoDebitReq request, out DoDebitRsp response)
		{
			response = new DoDebitRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}

		public ExecutionResult DoEbt(DoEbtReq request, out DoEbtRsp response)
		{
			response = new DoEbtRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}

		public ExecutionResult DoGift(DoGiftReq request, out DoGiftRsp response)
		{
			response = new DoGiftRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}

		public ExecutionResult DoLoyalty(DoLoyaltyReq request, out DoLoyaltyRsp response)
		{
			response = new DoLoyaltyRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}

		public ExecutionResult DoCash(DoCashReq request, out DoCashRsp response)
		{
			response = new DoCashRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}

		public ExecutionResult DoCheck(DoCheckReq request, out DoCheckRsp response)
		{
			response = new DoCheckRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return (null);
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return (result);
		}
#pragma warning disable CS0618 // Type or member is obsolete
		[System.Obsolete]
		public ExecutionResult CheckCardType(CheckCardTypeReq request, out CheckCardTypeRsp response)
		{
			response = new CheckCardTypeRsp();

			List<byte[]> transRequest = new List<byte[]>();

			if (_terminal.IsMultiCmd == Common.BOOL_YES)
			{
				_terminal.MultiCmdReqList.Add(request.Pack());
				return null;
			}

			transRequest.Add(request.Pack());

			List<byte[]> responseList = new List<byte[]>();

			ExecutionResult result = _terminal.Communication.DoProcess(transRequest, out responseList);

			if (result.GetErrorCode() == Constant.ERROR_OK)
			{
				response.UnPack(responseList[0]);
			}

			return result;
		}
#pragma warning restore CS0618 // Type or member is obsolete
	}
}
