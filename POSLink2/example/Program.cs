/*
 * Command-line sample that connects to a payment terminal over TCP, runs one credit sale, then
 * closes the batch and prints each result. The exit code is 2 for missing arguments, 0 when the
 * batch close returns Ok, and 1 otherwise.
 */
using System;
using POSLink2;
using POSLink2.Batch;
using POSLink2.CommSetting;
using POSLink2.Const;
using POSLink2.Transaction;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: POSLink2.Example <terminal-ip> <port> [amount-in-cents]");
    return 2;
}
POSLink2.POSLink2 poslink = POSLink2.POSLink2.GetPOSLink2();
poslink.SetLogSetting(new LogSetting { Enabled = false });
Terminal terminal = poslink.GetTerminal(new TcpSetting(args[0], int.Parse(args[1]), 60000));

var sale = new DoCreditReq { TransactionType = TransType.Sale };
// The amount is a string in cents, so the default "1000" means 10.00.
sale.AmountInformation.TransactionAmount = args.Length > 2 ? args[2] : "1000";
sale.TraceInformation.EcrRefNum = "1";
ExecutionResult result = terminal.Transaction.DoCredit(sale, out DoCreditRsp saleRsp);
Console.WriteLine($"credit sale: {result.GetErrorCode()} {saleRsp.ResponseCode} {saleRsp.ResponseMessage}" +
    $" approved {saleRsp.AmountInformation.ApproveAmount} auth {saleRsp.HostInformation.AuthCode} ref {saleRsp.HostInformation.HostRefNum}");

result = terminal.Batch.BatchClose(new BatchCloseReq(), out BatchCloseRsp batchRsp);
Console.WriteLine($"batch close: {result.GetErrorCode()} {batchRsp.ResponseCode} {batchRsp.ResponseMessage}" +
    $" count {batchRsp.TotalCount} amount {batchRsp.TotalAmount}");
// Only the batch close result sets the exit code, so a failed sale followed by a successful close
// still gives 0.
return result.GetErrorCode() == ExecutionResult.Code.Ok ? 0 : 1;
