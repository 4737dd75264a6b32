/*
 * Closes a payment terminal's batch and prints its settlement receipt. BatchProcessing passes the
 * terminal model from the request body to TerminalService. Only when the terminal answers with
 * response code "0" does it total the terminal's unbatched transactions into a new OrderBatches
 * row, stamp those transactions with the batch id and print the close-batch receipt on a
 * background task. Print prints a receipt for an existing batch again, and loads the batch's
 * transactions when the request omits them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using telviRo.ShareData;
using telviRo.Terminals.Model;

namespace telviRo.Repository.Terminals;

public class BatchRepository
{
    #region Response Builder

    private ResponseBuilder ResponseBuilder { get; set; }

    #endregion

    #region Request Data

    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }

    public string? Recall { get; set; }

    public bool IsLogin { get; set; }

    public string? StationId { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();

    #endregion

    #region Construction

    public BatchRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");

        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    #endregion

    public string Batch()
    {
        var batchResponse = BatchProcessing();
        return ResponseBuilder.WithRouter(Router).Success(batchResponse);
    }

    /// <summary>
    /// Does the same processing as Batch, but also hands the raw terminal response back through the
    /// out parameter besides serializing it into the response string.
    /// </summary>
    public string Batch(out TerminalBatchResponse batchResponse)
    {
        var innerBatchResponse = BatchProcessing();
        batchResponse = innerBatchResponse;
        return ResponseBuilder.WithRouter(Router).Success(innerBatchResponse);
    }

    private TerminalBatchResponse? BatchProcessing()
    {
        TerminalBatchResponse? batchResponse = null;
        try
        {
            var model = SerializeData.DeserializeObject<TerminalModel>(Data);
            var service = new TerminalService(model);

            batchResponse = service.Batch();
            // The property pattern also excludes a null response, so a null or non-"0" response is
            // returned unchanged with no database work.
            if (batchResponse is {ResponseCode: "0"})
            {
                //保存到完结表
                var batch = new OrderBatches();
                // Selects this terminal's transactions that have an empty BatchId, a non-negative
                // tender type and status 1, and loads their tip entries and operator for the
                // totals and the receipt.
                var transactions = MySqlORM.DB.Select<Transactions>()
                    .Where(o => o.BatchId == string.Empty)
                    .IncludeMany(t => t.Tips)
                    .Where(o => o.TerminalId == model.Terminal.Id)
                    .Where(o => o.TerminalTenderType >= 0)
                    .Where(t => t.Status == 1)
                    .Include(u => u.Operator)
                    .ToList();

                if (transactions.Any())
                {
                    batch.OperatorId = UserId!;
                    batch.StationId = model.StationId;
                    batch.TerminalId = model.Terminal?.Id;
                    // TransType 1 rows feed Amount, CDP, Transaction and Tips, and TransType 2
                    // rows feed Refund. For example, sales of 10.00 and 5.00 with tips of 1.00 and
                    // 0.50, plus a 3.00 refund, give Amount 15.00, Transaction 2, Tips 1.50 and
                    // Refund 3.00.
                    batch.Amount = transactions.Where(t => t.TransType == 1).Sum(r => r.ApproveAmount);
                    batch.CDP = transactions.Where(t => t.TransType == 1).Sum(r => r.SDP);
                    batch.Refund = transactions.Where(t => t.TransType == 2).Sum(r => r.ApproveAmount);
                    batch.Transaction = transactions.Where(t => t.TransType == 1).Count();
                    batch.Tips = transactions.Where(t => t.TransType == 1).Where(t => t.Tips != null)
                        .Sum(t => t.Tips == null ? decimal.Zero : t.Tips.Sum(tt => tt.Tips));
                    // The entity returned by InsertOrUpdate supplies the batch Id used below.
                    // CreatedAt is set on it after the save, so the receipt shows the local time
                    // taken here.
                    var myBatch = MySqlORM.DB.GetRepository<OrderBatches>().InsertOrUpdate(batch);
                    myBatch.CreatedAt = DateTime.Now;

                    // This update filters only on an empty BatchId and the terminal, without the
                    // tender type and status conditions of the query above.
                    MySqlORM.DB.Update<Transactions>().Set(o => o.BatchId == myBatch.Id)
                        .Where(o => o.BatchId == string.Empty)
                        .Where(o => o.TerminalId == model.Terminal.Id)
                        .ExecuteAffrows();

                    // The print task is not awaited, so the response returns before printing, and
                    // an exception inside the task never reaches the catch below.
                    Task.Run(() =>
                    {
                        var user = MySqlORM.DB.Select<Users>().Where(u => u.Id == batch.OperatorId).ToOne();

                        var printer = new PrinterService(StationId);
                        var order = new OrderModel();
                        order.StoreInformation = StoreCache.StoreInformation;
                        order.OrderCloseBatchModel = new OrderCloseBatchModel
                        {
                            OrderBatches = myBatch,
                            TerminalName = model.Terminal?.Name,
                            OperatorName = user?.Name,
                            StationId = StationId,
                            StationName = StoreCache.Stations?.Where(s => s.Id == StationId).FirstOrDefault() == null
                                ? null
                                : StoreCache.Stations.Where(s => s.Id == StationId).First().Name
                        };
                        order.CurrentDateTime = DateTime.Now;
                        order.OrderCloseBatchModel.Transactions = transactions;
                        // The user lookup and receipt model are built either way; only the print
                        // call depends on the auto batch receipt parameter being 1.
                        if (ParameterCache.IsPrintAutoBatchReceipt == 1)
                            printer.PrintCloseBatchReceipt(order);
                    });
                }
            }
        }
        catch (Exception e)
        {
            // The message is logged and the exception is rethrown with its stack intact, so Batch
            // builds no error response and the caller must handle the failure.
            LogRecorder.WriteLog(e.Message);
            throw;
        }

        return batchResponse;
    }

    public string Print()
    {
        var order = SerializeData.DeserializeObject<OrderModel>(Data);
        // When the request carries no transaction list, the batch's transactions are reloaded by
        // its id and terminal, and this query has no status condition, unlike the close step.
        if (order.OrderCloseBatchModel?.Transactions == null)
        {
            var transactions = MySqlORM.DB.Select<Transactions>()
                .Where(o => o.BatchId == order.OrderCloseBatchModel.OrderBatches.Id)
                .IncludeMany(t => t.Tips)
                .Where(o => o.TerminalId == order.OrderCloseBatchModel.OrderBatches.TerminalId)
                .Where(o => o.TerminalTenderType >= 0)
                .Include(u => u.Operator)
                .ToList();

            order.OrderCloseBatchModel.Transactions = transactions;
        }

        var printer = new PrinterService(StationId);
        // Store information comes from the cache and replaces whatever the request carried, and
        // the payload returned is the completed order model.
        order.StoreInformation = StoreCache.StoreInformation;
        printer.PrintCloseBatchReceipt(order);
        return ResponseBuilder.WithRouter(Router).Success(order);
    }
}
