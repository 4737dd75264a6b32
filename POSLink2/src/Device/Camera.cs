/*
 * Runs a camera scan on the shared terminal, either sending the packed request alone or queueing
 * it for a batch, and parses a successful reply.
 */
namespace POSLink2.Device
{
    using System.Collections.Generic;

    public class Camera
    {
        private Terminal _terminal;

        internal Camera(Terminal terminal)
        {
            this._terminal = terminal;
        }

        public ExecutionResult CameraScan(CameraScanReq request, out CameraScanRsp response)
        {
            response = new CameraScanRsp();

            List<byte[]> requeList = new List<byte[]>();

            // Batch mode only queues the packed frame and returns null, leaving the response
            // empty.
            if (1 == this._terminal.IsMultiCmd)
            {
                this._terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            requeList.Add(request.Pack());

            List<byte[]> readBufferList;
            ExecutionResult result = this._terminal.Communication.DoProcess(requeList, out readBufferList);

            // Parsing happens only on error code 0, and the result of UnPack is ignored.
            if (0 == (int)result.GetErrorCode())
            {
                response.UnPack(readBufferList[0]);
            }

            return result;
        }
    }
}
