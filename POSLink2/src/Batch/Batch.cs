/*
 * Sends batch-management requests to a terminal and fills typed responses from its replies. Each
 * of the seven public methods follows the same shape. It packs the request into bytes, then either
 * queues those bytes on the terminal's MultiCmdReqList when IsMultiCmd is 1, or sends them alone
 * through the terminal's Communication.DoProcess and unpacks the first reply when the result code
 * is Ok. The only shared state is the Terminal passed to the constructor, so a mode change made
 * there affects every method's next call.
 */
using System.Collections.Generic;

namespace POSLink2.Batch
{
    public class Batch
    {
        /// <summary>
        /// Supplies the multi-command flag, the queue of packed requests and the communication
        /// channel that every method uses.
        /// </summary>
        private Terminal _terminal;

        /// <summary>
        /// Internal, so instances are created within the library from an existing terminal, which
        /// is stored as given.
        /// </summary>
        internal Batch(Terminal terminal)
        {
            _terminal = terminal;
        }

        /// <summary> 
        /// Close batch
        /// </summary>
        /// <param name="request">Close batch request</param>
        /// <param name="response">Close Batch response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult BatchClose(BatchCloseReq request, out BatchCloseRsp response)
        {
            // Assigned before the mode check because an out parameter must be set on every path,
            // including the queued return below.
            response = new BatchCloseRsp();
            List<byte[]> requestList = new List<byte[]>();

            // In multi-command mode nothing is sent; the packed bytes are appended to the
            // terminal's queue instead.
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());               
                // Returns null rather than an ExecutionResult, so a caller must check for null
                // before calling GetErrorCode, and the response stays at its defaults.
                return null;
            }

            requestList.Add(request.Pack());
            // This initial list is discarded, since the out argument below replaces it.
            List<byte[]> responseList = new List<byte[]>();
            // Exactly one packet is sent, so a successful reply is read from index 0 of
            // responseList.
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            // On any error code other than Ok, the response keeps its constructor defaults and the
            // failed result is returned to the caller.
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                // The return value of UnPack is not checked, so the caller sees only the
                // communication result from DoProcess.
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }

        /// <summary> 
        /// Force Close batch
        /// </summary>
        /// <param name="request">Force Close batch request</param>
        /// <param name="response">Force Close Batch response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult ForceBatchClose(ForceBatchCloseReq request, out ForceBatchCloseRsp response)
        {
            // Same flow as BatchClose, with the B02 packet built by ForceBatchCloseReq.Pack.
            response = new ForceBatchCloseRsp();
            List<byte[]> requestList = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());               
                return null;
            }

            requestList.Add(request.Pack());
            List<byte[]> responseList = new List<byte[]>();
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            // The response is filled only when communication succeeded; the response code parsed
            // from the reply is kept apart from this execution result.
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }

        /// <summary> 
        /// Clear batch
        /// </summary>
        /// <param name="request">Clear batch request</param>
        /// <param name="response">Clear Batch response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult BatchClear(BatchClearReq request, out BatchClearRsp response)
        {
            response = new BatchClearRsp();
            List<byte[]> requestList = new List<byte[]>();

            // BatchClearReq packs the B04 code and the EDC type; in multi-command mode that packet
            // is queued unsent.
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());              
                return null;
            }

            requestList.Add(request.Pack());
            List<byte[]> responseList = new List<byte[]>();
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }

        /// <summary> 
        /// Purge batch
        /// </summary>
        /// <param name="request">Purge batch request</param>
        /// <param name="response">Purge Batch response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult PurgeBatch(PurgeBatchReq request, out PurgeBatchRsp response)
        {
            response = new PurgeBatchRsp();
            List<byte[]> requestList = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());                
                // Null here means the request was queued, not that it failed.
                return null;
            }

            requestList.Add(request.Pack());
            List<byte[]> responseList = new List<byte[]>();
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }

        /// <summary> 
        /// Saf upload
        /// </summary>
        /// <param name="request">Saf upload request</param>
        /// <param name="response">Saf upload response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult SafUpload(SafUploadReq request, out SafUploadRsp response)
        {
            response = new SafUploadRsp();
            List<byte[]> requestList = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());                
                return null;
            }

            requestList.Add(request.Pack());
            List<byte[]> responseList = new List<byte[]>();
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                // SafUploadRsp takes counts, amounts and the TOR section from fields 4 through 11
                // of the reply.
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }

        /// <summary> 
        /// Delete Saf File
        /// </summary>
        /// <param name="request">Delete Saf File request</param>
        /// <param name="response">Delete Saf File response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult DeleteSafFile(DeleteSafFileReq request, out DeleteSafFileRsp response)
        {
            response = new DeleteSafFileRsp();
            List<byte[]> requestList = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());               
                return null;
            }

            requestList.Add(request.Pack());
            List<byte[]> responseList = new List<byte[]>();
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                // Fills SafDeletedCount from field 4 and the TOR data from field 5 of the reply.
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }

        /// <summary> 
        /// Delete Transaction
        /// </summary>
        /// <param name="request">Delete Transaction request</param>
        /// <param name="response">Delete Transaction response</param>
        /// <returns>Execution result</returns>
        public ExecutionResult DeleteTransaction(DeleteTransactionReq request, out DeleteTransactionRsp response)
        {
            response = new DeleteTransactionRsp();
            List<byte[]> requestList = new List<byte[]>();

            // Every search key on the request, including empty ones, travels in the packed packet;
            // in multi-command mode that packet is queued instead.
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());                
                return null;
            }

            requestList.Add(request.Pack());
            List<byte[]> responseList = new List<byte[]>();
            ExecutionResult executionResult = _terminal.Communication.DoProcess(requestList, out responseList);
            if (executionResult.GetErrorCode() == ErrorCode.Ok)
            {
                // Only the response code, message and TOR section are read from this reply.
                response.UnPack(responseList[0]);
            }
            return executionResult;
        }
    }
}
