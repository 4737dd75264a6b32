/*
 * Forwards each full-integration EMV command to a terminal using one pattern: build an empty
 * response, then either queue the packed request bytes for a later batch or send them at once and
 * unpack the first reply. All six public methods share the single Terminal held in _terminal, and
 * on every call they read its IsMultiCmd flag, its MultiCmdReqList and its Communication object.
 * When IsMultiCmd is 1, a method returns null and leaves its response as freshly constructed, so
 * callers must check for null before using the result. Otherwise the ExecutionResult from
 * DoProcess is returned, and the response is filled only when that result reports success.
 */
using POSLink2.Util;
using System.Collections.Generic;

namespace POSLink2.FullIntegration
{
    public class FullIntegration
    {
        /// <summary>
        /// Set once by the internal constructor and never replaced, so every command uses the same
        /// terminal's mode flag, queue and communication channel.
        /// </summary>
        private Terminal _terminal;
        /// <summary>
        /// Internal function use only
        /// </summary>
        /// <param name="terminal"></param>
        internal FullIntegration(Terminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary>
        /// Get PIN Block
        /// </summary>
        /// <param name="request">Request of GetPinBlock command</param>
        /// <param name="response">Response of GetPinBlock command</param>
        /// <returns></returns>
        public ExecutionResult GetPinBlock(GetPinBlockReq request, out GetPinBlockRsp response)
        {
            // Created before the mode check so the out parameter is assigned on every path; in
            // batch mode it is returned without any data.
            response = new GetPinBlockRsp();
            List<byte[]> requestPacketList = new List<byte[]>();
            // A value of 1 means requests are collected instead of sent; any other value sends
            // immediately.
            if (_terminal.IsMultiCmd == 1)
            {
                // Pack builds the framed bytes from the request's current field values at this
                // point, so later changes to the request object do not alter the queued packet.
                _terminal.MultiCmdReqList.Add(request.Pack());
                // Null, not an ExecutionResult, tells the caller the command was only queued.
                return null;
            }
            // Each call sends exactly one request packet.
            requestPacketList.Add(request.Pack());
            List<byte[]> responsePacketList = new List<byte[]>();
            // DoProcess assigns responsePacketList through its out parameter, replacing the empty
            // list created on the line above.
            ExecutionResult execRet = _terminal.Communication.DoProcess(requestPacketList, out responsePacketList);
            // On any error code the response stays as constructed, and execRet carries the failure
            // back to the caller.
            if (execRet.GetErrorCode() == ErrorCode.Success)
            {
                // Only the first reply packet is parsed, and any value UnPack returns is not
                // checked here.
                response.UnPack(responsePacketList[0]);
            }
            return execRet;
        }

        /// <summary>
        /// Authorize Card
        /// </summary>
        /// <param name="request">Request of AuthorizeCard command</param>
        /// <param name="response">Response of AuthorizeCard command</param>
        /// <returns></returns>
        public ExecutionResult AuthorizeCard(AuthorizeCardReq request, out AuthorizeCardRsp response)
        {
            // Same queue-or-send flow as GetPinBlock; the packet built here starts with command
            // A40.
            response = new AuthorizeCardRsp();
            List<byte[]> requestPacketList = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            requestPacketList.Add(request.Pack());
            List<byte[]> responsePacketList = new List<byte[]>();
            ExecutionResult execRet = _terminal.Communication.DoProcess(requestPacketList, out responsePacketList);
            if (execRet.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(responsePacketList[0]);
            }
            return execRet;
        }

        /// <summary>
        /// Complete Online EMV
        /// </summary>
        /// <param name="request">Request of CompleteOnlineEmv command</param>
        /// <param name="response">Response of CompleteOnlineEmv command</param>
        /// <returns></returns>
        public ExecutionResult CompleteOnlineEmv(CompleteOnlineEmvReq request, out CompleteOnlineEmvRsp response)
        {
            // Same queue-or-send flow as GetPinBlock; the packet built here starts with command
            // A42.
            response = new CompleteOnlineEmvRsp();
            List<byte[]> requestPacketList = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            requestPacketList.Add(request.Pack());
            List<byte[]> responsePacketList = new List<byte[]>();
            ExecutionResult execRet = _terminal.Communication.DoProcess(requestPacketList, out responsePacketList);
            if (execRet.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(responsePacketList[0]);
            }
            return execRet;
        }

        /// <summary>
        /// Get EMV TLV Data
        /// </summary>
        /// <param name="request">Request of GetEmvTlvData command</param>
        /// <param name="response">Response of GetEmvTlvData command</param>
        /// <returns></returns>
        public ExecutionResult GetEmvTlvData(GetEmvTlvDataReq request, out GetEmvTlvDataRsp response)
        {
            // Same queue-or-send flow as GetPinBlock; the packet built here starts with command
            // A46.
            response = new GetEmvTlvDataRsp();
            List<byte[]> requestPacketList = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            requestPacketList.Add(request.Pack());
            List<byte[]> responsePacketList = new List<byte[]>();
            ExecutionResult execRet = _terminal.Communication.DoProcess(requestPacketList, out responsePacketList);
            if (execRet.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(responsePacketList[0]);
            }
            return execRet;
        }

        /// <summary>
        /// Set EMV TLV Data
        /// </summary>
        /// <param name="request">Request of SetEmvTlvData command</param>
        /// <param name="response">Response of SetEmvTlvData command</param>
        /// <returns></returns>
        public ExecutionResult SetEmvTlvData(SetEmvTlvDataReq request, out SetEmvTlvDataRsp response)
        {
            // Same queue-or-send flow as GetPinBlock, using SetEmvTlvDataReq and SetEmvTlvDataRsp.
            response = new SetEmvTlvDataRsp();
            List<byte[]> requestPacketList = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            requestPacketList.Add(request.Pack());
            List<byte[]> responsePacketList = new List<byte[]>();
            ExecutionResult execRet = _terminal.Communication.DoProcess(requestPacketList, out responsePacketList);
            if (execRet.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(responsePacketList[0]);
            }
            return execRet;
        }

        /// <summary>
        /// Input Account With EMV
        /// </summary>
        /// <param name="request">Request of InputAccountWithEmv command</param>
        /// <param name="response">Response of InputAccountWithEmv command</param>
        /// <returns></returns>
        public ExecutionResult InputAccountWithEmv(InputAccountWithEmvReq request, out InputAccountWithEmvRsp response)
        {
            // Same queue-or-send flow as GetPinBlock, using InputAccountWithEmvReq and
            // InputAccountWithEmvRsp.
            response = new InputAccountWithEmvRsp();
            List<byte[]> requestPacketList = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            requestPacketList.Add(request.Pack());
            List<byte[]> responsePacketList = new List<byte[]>();
            ExecutionResult execRet = _terminal.Communication.DoProcess(requestPacketList, out responsePacketList);
            if (execRet.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(responsePacketList[0]);
            }
            return execRet;
        }

    }
}
