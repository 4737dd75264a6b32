/*
 * Runs the report commands against a terminal. Each public method packs a request and then takes
 * one of two paths. In multi-command mode it queues the bytes on the terminal's MultiCmdReqList
 * and returns null. Otherwise it sends the single request through the terminal's
 * Communication.DoProcess and, on success, parses the first reply into the out response. The
 * response object is created before either path, so callers get an empty one when the request is
 * queued or fails. Three methods build their request themselves because it has no caller-set
 * fields.
 */
using System.Collections.Generic;

namespace POSLink2.Report
{
    /// <summary>
    /// Instances are created only inside the library through the internal constructor. All methods
    /// use the same terminal's mode flag, queue and link.
    /// </summary>
    public class Report
    {
        private List<byte[]> _requestMessage;
        /// <summary>
        /// Supplies IsMultiCmd, MultiCmdReqList and Communication for every call.
        /// </summary>
        private Terminal _terminal;

        internal Report(Terminal terminal)
        {
            _requestMessage = new List<byte[]>();
            _terminal = terminal;
        }

        /// <summary>
        /// Local Total Report
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult LocalTotalReport(LocalTotalReportReq request, out LocalTotalReportRsp response)
        {
            // Assigned first, so the out parameter is set on every path, including the queued and
            // failed ones.
            response = new LocalTotalReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            // In multi-command mode the request is only queued and nothing is sent here. The
            // method returns null and response stays empty, so callers must check for null before
            // calling GetErrorCode.
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                // DoProcess receives a one-element list and fills responseMsg, and only its first
                // element is read below.
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    // Parsing happens only on success. On any other error code the response keeps
                    // its constructor defaults, and the result is returned as it came back.
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// Local Detail Report
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult LocalDetailReport(LocalDetailReportReq request, out LocalDetailReportRsp response)
        {
            // Follows the same queue-or-send flow as LocalTotalReport, using the caller's detail
            // request.
            response = new LocalDetailReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// Local Failed Report
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult LocalFailedReport(out LocalFailedReportRsp response)
        {
            // The request is built here because the caller supplies no request object.
            LocalFailedReportReq request = new LocalFailedReportReq();
            response = new LocalFailedReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    // On success the first reply element is parsed; otherwise the empty response
                    // is left as it is.
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// Host Total Report
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult HostReport(out HostReportRsp response)
        {
            // As in LocalFailedReport, the request is created internally with its constructor's
            // values.
            HostReportReq request = new HostReportReq();
            response = new HostReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// History Report
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult HistoryReport(out HistoryReportRsp response)
        {
            // Also builds its own request, then queues or sends it like the other report methods.
            HistoryReportReq request = new HistoryReportReq();
            response = new HistoryReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// SAF Summary Report
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult SafSummaryReport(SafSummaryReportReq request, out SafSummaryReportRsp response)
        {
            // Queues or sends the caller's SAF summary request exactly as LocalTotalReport does.
            response = new SafSummaryReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

        /// <summary>
        /// Host Detail Report
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public ExecutionResult HostDetailReport(HostDetailReportReq request, out HostDetailReportRsp response)
        {
            // Queues or sends the caller's request the same way. A null result again means the
            // request was only queued.
            response = new HostDetailReportRsp();

            List<byte[]> requestMsg = new List<byte[]>();
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }
            else
            {
                requestMsg.Add(request.Pack());
                List<byte[]> responseMsg = new List<byte[]>();
                ExecutionResult result = _terminal.Communication.DoProcess(requestMsg, out responseMsg);
                if (result.GetErrorCode() == ErrorCode.Success)
                {
                    response.UnPack(responseMsg[0]);
                    return result;
                }
                return result;
            }
        }

    }
}
