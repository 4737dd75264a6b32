/*
 * Drives a payment terminal chosen by manufacturer from the model given to the constructor. Manage
 * and Batch each build a fresh terminal object, copy the connection type, IP, port and timeout to
 * it, call Init and SetTenderType, then run the operation and read its response, rewriting a
 * response code of "000000" to "0". Cancel copies the same settings and calls Cancel without Init
 * or a tender type.
 */
using telviRo.Model;
using telviRo.Terminals;
using telviRo.Terminals.Model;

namespace telviRo.Repository.Services;

public class TerminalService
{
    public TerminalModel TerminalModel { get; set; }
    public ulong? OrderId { get; set; }

    public TerminalService(TerminalModel terminalModel)
    {
        // A null tender type is set to 0 on the caller's model, so the (int) casts in Manage and
        // Batch don't throw.
        if(terminalModel.TerminalTenderType == null) terminalModel.TerminalTenderType = 0;
        TerminalModel = terminalModel;
    }

    /// <summary>
    /// 设备管理
    /// </summary>
    /// <returns></returns>
    public TerminalManageResponse Manage()
    {
        Terminal t = new Terminal();

        var terminal = t.GetTerminal(TerminalModel.Terminal.Manufacturer);

        terminal.CommunicationType = TerminalModel.Terminal.CommunicationType;
        terminal.IpAddress = TerminalModel.Terminal.Ip;
        terminal.Port = TerminalModel.Terminal.Port;
        terminal.Timeout = TerminalModel.Terminal.TimeOut;
        terminal.Init();
        terminal.SetTenderType((int)TerminalModel.TerminalTenderType);
        terminal.Manage();

        var result = terminal.GetManageResponse();

        // Any other code, or a null response, is returned as it came.
        if (result != null && result.ResponseCode == "000000")
        {
            result.ResponseCode = "0";
            return result;
        }
        return result;
    }

    /// <summary>
    /// 交易结算
    /// </summary>
    /// <returns></returns>
    public TerminalBatchResponse Batch()
    {
        Terminal t = new Terminal();

        var terminal = t.GetTerminal(TerminalModel.Terminal.Manufacturer);

        terminal.CommunicationType = TerminalModel.Terminal.CommunicationType;
        terminal.IpAddress = TerminalModel.Terminal.Ip;
        terminal.Port = TerminalModel.Terminal.Port;
        terminal.Timeout = TerminalModel.Terminal.TimeOut;
        terminal.Init();

        var tenderType = (int)TerminalModel.TerminalTenderType;
        terminal.SetTenderType(tenderType);
        terminal.BatchClose();

        var result = terminal.GetBatchResponse();

        if (result != null && result.ResponseCode == "000000")
        {
            result.ResponseCode = "0";
            return result;
        }
        return result;
    }

    /// <summary>
    /// 取消交易
    /// </summary>
    public void Cancel()
    {
        Terminal t = new Terminal();

        var terminal = t.GetTerminal(TerminalModel.Terminal.Manufacturer);

        terminal.CommunicationType = TerminalModel.Terminal.CommunicationType;
        terminal.IpAddress = TerminalModel.Terminal.Ip;
        terminal.Port = TerminalModel.Terminal.Port;
        terminal.Timeout = TerminalModel.Terminal.TimeOut;
        // Nothing is returned, so the caller gets no result from the cancel.
        terminal.Cancel();
    }
}
