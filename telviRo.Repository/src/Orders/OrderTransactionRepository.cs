/*
 * Serves order payment transactions: listing, single fetch, create, update, delete, receipt
 * printing and payment. The constructor copies the request's body, router, query parameters and
 * user, shift and station ids into properties that every method reads. Each method returns a JSON
 * string built by ResponseBuilder, which already carries the recall value and station id and is
 * tagged with the router on each reply. Single payments go through TransactionService and bulk
 * payments through PayProcessing. Both are serialized by one static lock, so only one payment runs
 * at a time across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.ShareData;
using RequestModel = telviRo.Model.RequestModel;

namespace telviRo.Repository.Orders;

public partial class OrderTransactionRepository
{
    private ResponseBuilder ResponseBuilder { get; set; }
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string ShiftId { get; set; }
    public string Router { get; set; }
    public string Parameters { get; set; }
    public string Recall { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>
    {
    };

    public bool IsLogin { get; set; }
    public string StationId { get; set; }
    public List<string> IgnoreShiftIn { get; set; }
    protected TransactionService orderPayService { get; set; }

    /// <summary>
    /// Static, so every repository instance shares this one lock for payments.
    /// </summary>
    private static readonly object lockObject = new object();

    private readonly telviRo.LicenseBase.License license = telviRo.LicenseBase.License.GetLicense();

    /// <summary>
    /// Kept so the rest of the class can reach request fields that the constructor does not copy.
    /// </summary>
    private RequestModel Request { get; set; }

    public OrderTransactionRepository(RequestModel request)
    {
        IgnoreShiftIn = new List<string>() { "Count", "Signature" };
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
        // Rejects any request without a shift id unless its method is listed in IgnoreShiftIn, so
        // only Count and Signature work before shift-in.
        if (string.IsNullOrEmpty(request.ShiftId) && !IgnoreShiftIn.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Please Shift In");
        Request = request;
        // Raw JSON body; Create, Update, UpdateOrCreate, Print, Pay and PayBulk each deserialize
        // it into their own model.
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        ShiftId = request.ShiftId;
        StationId = request.StationId ?? string.Empty;
        orderPayService = new TransactionService();
        ResponseBuilder = new ResponseBuilder();
        // Set once here, so every response from this instance carries the same recall value and
        // station.
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    public string GetOne(string id)
    {
        var transaction = MySqlORM.DB.Select<Entity.Transactions>().Where(item => item.Id == id).ToOne();
        if (transaction != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(transaction);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    public string GetAll()
    {
        DynamicFilterInfo filter = null;
        // Parameters is a URL query string such as "page=2&perpage=10&filter=...". When page or
        // perpage is missing or not a number, it falls back to 0 or 10.
        var queryParameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        int page = int.TryParse(queryParameters.Get("page"), out var p) ? p : 0;
        int perpage = int.TryParse(queryParameters.Get("perpage"), out var sp) ? sp : 10;
        string filterString = queryParameters.Get("filter");
        var options = MySqlORM.DB.Select<Entity.Transactions>();
        if (filterString != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);
        if (filter != null && filter.Filters.Count > 0)
        {
            options.WhereDynamicFilter(filter);
        }
        options.Include(t => t.Terminal);
        options.Include(t => t.Operator);
        options.IncludeMany(t => t.Tips);
        // Runs before paging is applied, so the totals computed below cover every row that matches
        // the filter, not just the current page.
        var list = options.ToList();
        // Paging applies only when both values are positive; page=2 with perpage=10 returns rows
        // 11 to 20, and the default page of 0 returns every row.
        if (page > 0 && perpage > 0) options.Page(page, perpage);
        options.Count(out var total);
        options.OrderByDescending(c => c.Id);
        var transactions = options.ToList();
        List<Entity.Transactions> transactionsCopy = new List<Entity.Transactions>();
        foreach (var item in transactions)
        {
            // Rows of TransType 16 take CDP, SDP, amounts, change and tips from the transaction
            // named by TransRefId. A row whose referenced transaction is not found keeps its own
            // values.
            if (item.TransType.GetValueOrDefault() == 16 && item.TransRefId != null && !string.IsNullOrEmpty(item.TransRefId))
            {
                var transaction = MySqlORM.DB.Select<Entity.Transactions>(item.TransRefId).IncludeMany(t => t.Tips).ToOne();
                if (transaction != null)
                {
                    item.CDP = transaction.CDP;
                    item.SDP = transaction.SDP;
                    item.Amount = transaction.Amount;
                    item.ApproveAmount = transaction.ApproveAmount;
                    item.Tips = transaction.Tips;
                    item.Change = transaction.Change;
                }

            }
            transactionsCopy.Add(item);
        }
        Dictionary<JsonArray, List<Entity.Transactions>> data = new Dictionary<JsonArray, List<Entity.Transactions>>();
        decimal pay = 0;
        decimal tips = 0;
        // With no TransType filter, pay is approved sales (type 1) minus approved voids (type 2),
        // and only sale tips count. For example, sales of 100 and 50 and a void of 30 give pay
        // 120.
        if (filter == null || !filter.Filters.Any(t => t.Field == "TransType"))
        {
            var sale = list.Where(t => t.TransType.GetValueOrDefault() == 1).Sum(t => t.ApproveAmount);
            tips = list.Where(t => t.TransType.GetValueOrDefault() == 1 && t.Tips != null).Sum(t => t.Tips.Sum(tt => tt.Tips));
            var @void = list.Where(t => t.TransType.GetValueOrDefault() == 2).Sum(t => t.ApproveAmount);
            pay = sale - @void;
        }
        else
        {
            // With a TransType filter the matching rows are already narrowed, so all approved
            // amounts and all tips are summed.
            var payAmount = list.Sum(t => t.ApproveAmount);
            tips = list.Where(t => t.Tips != null).Sum(t => t.Tips.Sum(tt => tt.Tips));
            pay = payAmount;
        }
        var statistics = new JsonArray { pay, tips };
        // The reply is a one-entry dictionary whose key is the [pay, tips] pair and whose value is
        // the page of transactions.
        data.Add(statistics, transactionsCopy);
        var cdp = ResponseBuilder.WithRouter(Router).WithTotal(total).Success(data);
        return cdp;
    }

    public string Create()
    {
        var model = SerializeData.DeserializeObject<Entity.Transactions>(Data);
        // InsertOrUpdate decides by the model's primary key whether to insert or update, so Create
        // behaves the same as UpdateOrCreate.
        var transaction = MySqlORM.DB.GetRepository<Entity.Transactions>().InsertOrUpdate(model);
        if (transaction != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(transaction);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }

    public string Update()
    {
        var model = SerializeData.DeserializeObject<Entity.Transactions>(Data);
        // Updates the row matched by the model's primary key. The reply returns the affected-row
        // count, not an id.
        var id = MySqlORM.DB.Update<Entity.Transactions>().SetSource(model).ExecuteAffrows();
        if (id > 0)
        {
            return ResponseBuilder.WithRouter(Router).Success(id);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    public string UpdateOrCreate()
    {
        var model = SerializeData.DeserializeObject<Entity.Transactions>(Data);
        var transaction = MySqlORM.DB.GetRepository<Entity.Transactions>().InsertOrUpdate(model);
        if (transaction != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(transaction);
        }
        else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Remove(string transactionId)
    {
        var id = MySqlORM.DB.Delete<Entity.Transactions>().Where(item => item.Id == transactionId).ExecuteAffrows();
        if (id > 0)
        {
            return ResponseBuilder.WithRouter(Router).Success(transactionId);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    public string Print()
    {
        var data = SerializeData.DeserializeObject<OrderModel>(Data);
        OrderModel orderModel = null;
        data.StoreInformation = StoreCache.StoreInformation;
        if (data.OrderTransaction != null)
        {
            // Reloads the transaction and its tips from the database by id, so the receipt uses
            // stored values rather than those in the request body.
            data.OrderTransaction = MySqlORM.DB.Select<Entity.Transactions>(data.OrderTransaction.Id).IncludeMany(t => t.Tips).ToOne();
        }
        // Only TransType 1, a credit card receipt, and 16, a void receipt, print. Any other type,
        // or a transaction not found, leaves orderModel null and returns "Print Failed".
        if (data.OrderTransaction?.TransType == 1)
        {
            PrinterService printer = new PrinterService(StationId);
            orderModel = printer.PrintCreditCardReceipt(data);
        }
        if (data.OrderTransaction?.TransType == 16)
        {
            if (data.OrderTransaction.TransRefId != null && !string.IsNullOrEmpty(data.OrderTransaction.TransRefId))
            {
                // For a TransType 16 record, the receipt is printed from the referenced
                // transaction. This reload does not include tips.
                data.OrderTransaction = MySqlORM.DB.Select<Entity.Transactions>(data.OrderTransaction.TransRefId).ToOne();
            }
            PrinterService printer = new PrinterService(StationId);
            orderModel = printer.PrintVoidReceipt(data);
        }

        if (orderModel != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(orderModel);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Print Failed");
    }

    public string Pay()
    {
        OrderModel orderModel = new OrderModel();
        TransactionModel transactionModel = SerializeData.DeserializeObject<TransactionModel>(Data);
        bool lockTaken = false;

        try
        {
            // TryEnter without a timeout does not wait. If another payment holds the lock, the
            // call returns an empty string instead of a response.
            Monitor.TryEnter(lockObject, ref lockTaken);
            if (lockTaken)
            {
                orderModel = PayProcessing(transactionModel);
                return ResponseBuilder.WithRouter(Router).Success(orderModel);
            }

            return "";
        }
        catch (Exception ex)
        {
            // Failures from payment processing return code 402 with the error message, and the
            // data is the empty OrderModel created at the start.
            return ResponseBuilder.WithRouter(Router)
                .WithCode(402)
                .WithData(orderModel)
                .Error(ex.Message);
        }
        finally
        {
            // Releases the lock only when this call acquired it. Exiting a lock it never took
            // would throw.
            if (lockTaken)
            {
                Monitor.Exit(lockObject);
            }
        }
    }

    public string PayBulk()
    {
        OrderModel orderModel = new OrderModel();
        List<TransactionModel> transactionModel = SerializeData.DeserializeObject<List<TransactionModel>>(Data);
        OrderMergeModel orderMergeModel = new OrderMergeModel();
        List<OrderModel> orderModels = new List<OrderModel>();
        bool lockTaken = false;
        if (transactionModel.Any())
        {
            // When the first entry has TenderType 2, every later entry is marked locked and
            // stand-alone, and told not to refresh CDP.
            if (transactionModel.First().TenderType == 2)
            {
                transactionModel.Skip(1).ToList().ForEach(t =>
               {
                   t.IsLocked = 1;
                   t.IsStandAlone = 1;
                   t.IsNotRefreshCDP = true;
               });
            }
            if (transactionModel.Count > 1)
            {
                // Whenever there are at least two entries, the one at index 1 is set to refresh
                // CDP again, whatever the tender type. With three entries under TenderType 2, only
                // the third keeps IsNotRefreshCDP set.
                TransactionModel lastTransaction = transactionModel.ElementAt(1);
                lastTransaction.IsNotRefreshCDP = false;
            }
        }
        try
        {
            Monitor.TryEnter(lockObject, ref lockTaken);
            if (lockTaken)
            {
                string result = string.Empty;
                foreach (var item in transactionModel)
                {
                    item.IsLocked = 1;
                    // An entry with no order id, or an id of "0", is processed as a merge payment
                    // without an order of its own, so it adds nothing to the merged receipt.
                    if (string.IsNullOrEmpty(item.OrderId) || item.OrderId == "0")
                    {
                        item.IsMergePay = 1;
                        result =  PayProcessing(item, false);
                    }
                    else
                    {
                        orderModels.Add(PayProcessing(item));
                    }
                }

                if (orderModels.Any())
                {
                    orderMergeModel.orderModels = orderModels;
                    // The merged receipt amount is the sum of each processed order's TotalPaid,
                    // and the printer's result is what gets returned.
                    orderMergeModel.Amount = orderModels.Sum(t => t.Order.TotalPaid);
                    var printer = new PrinterService(StationId);
                    var orders = printer.PrintMergePayReceipt(orderMergeModel);
                    return ResponseBuilder.WithRouter(Router).Success(orders);
                }
                else
                {
                    // When no entry had an order id, or the list was empty, the reply is an empty
                    // OrderModel.
                    return ResponseBuilder.WithRouter(Router).Success(orderModel);
                }
            }

            return "";
        }
        catch (Exception ex)
        {
            return ResponseBuilder.WithRouter(Router)
                .WithCode(402)
                .WithData(orderModel)
                .Error(ex.Message);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(lockObject);
            }
        }
    }
}
