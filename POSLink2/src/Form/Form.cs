/*
 * Sends on-screen form commands to a terminal. Each public method packs its request into one
 * framed byte packet. If the terminal's IsMultiCmd flag equals 1, the packet is queued on the
 * terminal. Otherwise it is sent through Communication.DoProcess, and the first reply packet is
 * unpacked into the out response. All nine methods follow this same path and differ only in their
 * request and response types. In queued mode nothing is sent, null is returned and the response is
 * a fresh empty object, so callers must check the result for null before reading an error code.
 */
namespace POSLink2.Form
{
    using global::POSLink2.Form.Requests;
    using global::POSLink2.Form.Responses;
    using System.Collections.Generic;

    public class Form
    {
        /// <summary>
        /// Terminal whose IsMultiCmd flag, MultiCmdReqList queue and Communication channel every
        /// method reads; assigned once by the constructor.
        /// </summary>
        private Terminal _terminal;

        /// <summary>
        /// Internal, so only code in this assembly can bind a Form to a terminal; a null terminal
        /// is not rejected here and would only fail when a command first reads IsMultiCmd.
        /// </summary>
        internal Form(Terminal terminal)
        {
            this._terminal = terminal;
        }

        /// <summary>
        /// Takes no input because the clear request has no fields beyond its command code, so the
        /// method builds the request itself.
        /// </summary>
        public ExecutionResult ClearMessage(out ClearMessageRsp response)
        {
            ClearMessageReq request = new ClearMessageReq();
            response = new ClearMessageRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            // Only the value 1 selects queued mode; any other value sends the packet immediately.
            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                // Null means the packet was queued, not sent; the out response stays the empty
                // object created above.
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            // Sends the single packet and collects the reply; DoProcess fills rcvPkts through its
            // out parameter, replacing the empty list created above.
            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            // Only a Success result leads to unpacking; on any other code the response keeps its
            // empty defaults and the cause is carried in ret.
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                // Only the first received packet is read; any further packets in rcvPkts are
                // ignored.
                response.UnPack(rcvPkts[0]);
            }
            return ret;
        }

        /// <summary>
        /// request must not be null, because Pack is called on it on both the queued and the direct
        /// path.
        /// </summary>
        public ExecutionResult InputText(InputTextReq request, out InputTextRsp response)
        {
            response = new InputTextRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                // Packing at enqueue time fixes the field values as they are at this call; setting
                // properties on the request afterwards does not change the queued packet.
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        public ExecutionResult RemoveCard(RemoveCardReq request, out RemoveCardRsp response)
        {
            response = new RemoveCardRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        public ExecutionResult ShowDialogForm(ShowDialogFormReq request, out ShowDialogFormRsp response)
        {
            response = new ShowDialogFormRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        public ExecutionResult ShowDialog(ShowDialogReq request, out ShowDialogRsp response)
        {
            response = new ShowDialogRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        /// <summary>
        /// Pack reads the stored item-detail string, so ShowItemReq.SetItemDetail must be called
        /// before this method for the item list to be included.
        /// </summary>
        public ExecutionResult ShowItem(ShowItemReq request, out ShowItemRsp response)
        {
            response = new ShowItemRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        public ExecutionResult ShowMessage(ShowMessageReq request, out ShowMessageRsp response)
        {
            response = new ShowMessageRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        public ExecutionResult ShowTextBox(ShowTextBoxReq request, out ShowTextBoxRsp response)
        {
            response = new ShowTextBoxRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }

        public ExecutionResult ShowMessageCenter(ShowMessageCenterReq request, out ShowMessageCenterRsp response)
        {
            response = new ShowMessageCenterRsp();

            List<byte[]> sndPkts = new List<byte[]>();

            if (_terminal.IsMultiCmd == 1)
            {
                _terminal.MultiCmdReqList.Add(request.Pack());
                return null;
            }

            sndPkts.Add(request.Pack());

            List<byte[]> rcvPkts = new List<byte[]>();

            ExecutionResult ret = _terminal.Communication.DoProcess(sndPkts, out rcvPkts);
            if (ret.GetErrorCode() == ErrorCode.Success)
            {
                response.UnPack(rcvPkts[0]);
            }

            return ret;
        }
    }
}
