/*
 * Handles house-account transaction requests. The constructor copies the request's fields: body
 * text into Data, the query string into Parameters, and the user, shift and station ids. Each
 * method then works on Transactions rows through the FreeSql MySQL instance and returns a response
 * string from the shared ResponseBuilder, tagged with Router. Pay and Refund first check that the
 * station and the Redis order key exist. They then run TransactionService.Execute inside a
 * database transaction. Pay also adds any CDP surcharge before charging, and afterwards prints a
 * receipt and, for tender type 1, opens the cash drawer. Void runs the service on a void-typed
 * copy and then marks the original row void.
 */
using telviRo.LicenseBase;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Entity;
using telviRo.Repository.Services;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Devices;
using telviRo.Common.Helper;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using DB = telviRo.Common.DB;

namespace telviRo.Repository.HouseAccount;

public class HouseAccountTransactionRepository
{
    /// <summary>
    /// Created once per instance in the constructor with recall and station already set, so each
    /// method only adds the router.
    /// </summary>
    private ResponseBuilder ResponseBuilder { get; set; }
    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? ShiftId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }
    public string? Recall { get; set; }
    public bool IsLogin { get; set; } = false;
    public string? StationId { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>();

    protected TransactionService orderPayService { get; set; }
    /// <summary>
    /// Kept so Pay can hand the same request on to CashDrawerRepository.
    /// </summary>
    private RequestModel Request { get; set; }

    public HouseAccountTransactionRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
        // A missing or empty ShiftId aborts construction, so every method can assume ShiftId is
        // set.
        if (string.IsNullOrEmpty(request.ShiftId)) throw new InvalidOperationException("Please Shift In");
        Request = request;
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        ShiftId = request.ShiftId;
        // An absent station id becomes an empty string, and that value goes to ResponseBuilder and
        // PrinterService.
        StationId = request.StationId ?? string.Empty;
        orderPayService = new TransactionService();

        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    /// <summary>
    /// Looks up one row by Id; if nothing matches, the caller gets an error response rather than
    /// null.
    /// </summary>
    public string GetOne(string id)
    {
        var entity = DB.MySqlORM.DB.Select<Transactions>().Where(item => item.Id == id).ToOne();
        if (entity != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(entity);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }
    public string GetAll()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        // Reads page, perpage and filter from the query string. Page defaults to 0 and perpage to
        // 10.
        var particleArr = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        int page = int.TryParse(particleArr.Get("page"), out var c_page) ? c_page : 0;
        int perPage = int.TryParse(particleArr.Get("perpage"), out var c_per_page) ? c_per_page : 10;

        string filter = particleArr.Get("filter");

        var sql = DB.MySqlORM.DB.Select<Transactions>();

        // The filter value must be JSON for a DynamicFilterInfo; it is applied only when it has at
        // least one filter.
        if (filter != null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            sql.WhereDynamicFilter(dynamicFilterInfo);
        }

        //total
        var objs = sql.ToList();

        // Paging applies only when both values are positive, so page=0 returns all matching rows.
        if (page > 0 && perPage > 0)
            sql.Page(page, perPage);
        sql.Count(out var count);
        // Newest rows come first, ordered by Id descending.
        sql.OrderByDescending(c => c.Id);
        var histories = sql.ToList();

        var newHistories = new List<Transactions>();
        foreach (var item in histories)
        {
            // The operator is resolved from the cached user list and stays null when no user
            // matches.
            item.Operator = GlobalCache.UserList.Users.Where(u => u.Id == item.OperatorId).FirstOrDefault();
            // One terminal query runs for each row on the page.
            item.Terminal = DB.MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == item.TerminalId).ToOne();
            newHistories.Add(item);
        }

        // The response is a dictionary with one entry: its key is the total ApproveAmount and its
        // value is the page rows. For example, matches of 10.00 and 5.50 give the key 15.50.
        var paymentData = new Dictionary<decimal, List<Transactions>>();
        decimal paymentTotal = objs.Sum(t => t.ApproveAmount);
        paymentData.Add(paymentTotal, newHistories);
        
        return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(paymentData);
    }
    /// <summary>
    /// Uses InsertOrUpdate on the deserialized body; a null result is reported as a failure.
    /// </summary>
    public string Create()
    {
        var model = SerializeData.DeserializeObject<Transactions>(Data);
        var transaction = DB.MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(model);
        if (transaction != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(transaction);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Create Failed");
    }
    public string Update()
    {
        var model = SerializeData.DeserializeObject<Transactions>(Data);
        // Updates the row matching the model's primary key; zero affected rows, such as for an
        // unknown id, gives an error.
        var updateResult = DB.MySqlORM.DB.Update<Transactions>().SetSource(model).ExecuteAffrows();
        if (updateResult > 0)
        {
            return ResponseBuilder.WithRouter(Router).Success(updateResult);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }
    /// <summary>
    /// Same path as Create; only the error text differs.
    /// </summary>
    public string UpdateOrCreate()
    {
        var model = SerializeData.DeserializeObject<Transactions>(Data);
        var transaction = DB.MySqlORM.DB.GetRepository<Transactions>().InsertOrUpdate(model);
        if (transaction != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(transaction);
        }
        else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }
    public string Remove(string transactionId)
    {

        // Deletes by id. Success echoes the id back, and zero deleted rows is an error.
        var removeResult = DB.MySqlORM.DB.Delete<Transactions>().Where(item => item.Id == transactionId).ExecuteAffrows();
        if (removeResult > 0)
        {
            return ResponseBuilder.WithRouter(Router).Success(transactionId);
        }
        else return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }
    public string Print()
    {
        var orderModel = SerializeData.DeserializeObject<OrderModel>(Data);
        // Store details are copied from the shared store cache onto the order before it is handed
        // to the printer service.
        orderModel.StoreInformation = ShareData.StoreCache.StoreInformation;

        var printService = new Services.PrinterService(StationId);
        printService.PrintCreditCardReceipt(orderModel);
        if (orderModel != null)
        {
            return ResponseBuilder.WithRouter(Router).Success(orderModel);
        }
        else return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
    }

    public string Pay()
    {
        var orderTransaction = SerializeData.DeserializeObject<TransactionModel>(Data);
        // Operator and shift always come from the request, overriding any values in the body.
        orderTransaction.OperatorId = UserId;
        orderTransaction.ShiftId = ShiftId;

        //check tender is cdp tender type and cdpconfig for tender type
        var toggleParameters = DB.MySqlORM.DB.Select<SettingParameters>().ToList();
        var cdpConfig = toggleParameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.CdpApply.ToString()).FirstOrDefault();
        // CDP applies only when the CdpApply parameter exists, is On, and the amount is positive.
        if (cdpConfig != null && cdpConfig.Status == (sbyte)SettingParameterEnum.ParameterState.On && orderTransaction.Amount > 0)
        {
            var tenderTypeConfig = toggleParameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.TenderTypeForCdp.ToString()).FirstOrDefault();
            // Tender type 0 always gets CDP, type 1 only when TenderTypeForCdp is On, and any
            // other type never does.
            if (orderTransaction.TerminalTenderType == 0 || (orderTransaction.TerminalTenderType == 1 && tenderTypeConfig.Status == (sbyte)SettingParameterEnum.ParameterState.On))
            {
                // The fraction returned for the CdpApply value is multiplied by the amount and
                // rounded to cents with midpoints away from zero. For example, a rate of 0.035 on
                // 10.00 gives 0.35, and a raw 0.125 would round to 0.13. The rounded CDP is then
                // added to the amount charged.
                decimal cdpRate = HelperFunctions.GetNumPercentage(cdpConfig.Value, '%');
                decimal cdpPayment = orderTransaction.Amount * cdpRate;
                orderTransaction.CDP = Math.Round(cdpPayment, 2, MidpointRounding.AwayFromZero);
                orderTransaction.Amount += orderTransaction.CDP;
            }
        }

        // Missing station or Redis order returns an error before anything is charged.
        var station = DB.MySqlORM.DB.Select<SettingStations>().Where(t=>t.Id == orderTransaction.StationId).ToOne();
        if (station == null)
            return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
        if (!DB.CSRedisORM.DB.Exists(orderTransaction.RedisId))
            return ResponseBuilder.WithRouter(Router).Error("No Order Found");
        // The terminal and its stand-alone flag are attached only when the station names a
        // terminal.
        if (!string.IsNullOrEmpty(station.Terminal))
        {
            var deviceTerminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
            orderTransaction.Terminal = deviceTerminal;
            orderTransaction.IsStandAlone = deviceTerminal.IsStandAlone;
        }

        var rediskey = orderTransaction.RedisId;
        // The order snapshot comes from Redis as JSON under the request's RedisId.
        var jsonData = DB.CSRedisORM.DB.Get(rediskey);
        var orderModel = SerializeData.DeserializeObject<OrderModel>(jsonData);
        
        try
        {
            var orderPayhandelModel = new OrderPayResponseModel();
            orderPayhandelModel.SelectedKey = orderModel.SelectedKey;
            // Thrown inside the try block, so it becomes the 402 response below.
            if(orderTransaction.Amount < 0 )
            {
                throw new InvalidOperationException("Payment Amount Cannot Be Negative");
            }
            var paymentService = new TransactionService(orderTransaction);
            // Execute runs inside a MySQL transaction. Any exception rolls it back and is rethrown
            // as InvalidDataException with the same message, which the outer catch turns into a
            // 402.
            MySqlORM.DB.Transaction(() =>
                {
                    try
                    {
                        var transaction = paymentService.Execute();
                        // A result without an Id counts as a failure, and its Notes become the
                        // error message.
                        if (transaction == null || transaction.Id == null || string.IsNullOrEmpty(transaction.Id))
                        {
                            throw new InvalidDataException(transaction == null ? "Transaction Not Found" : transaction.Notes);
                        }
                        // The committed transaction is stored on the order, which the print and
                        // drawer tasks and the success response all use.
                        orderModel.OrderTransaction = transaction;
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidDataException(ex.Message);
                    }
                });
            Task printTask = null;
            printTask = Task.Run<OrderModel>(() =>
                {
                    // A ReceiptPrintConfirm value of 1 or -1 skips printing; a missing entry or
                    // any other value prints the credit receipt.
                    var printConfirm = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == "ReceiptPrintConfirm").FirstOrDefault();
                    if (printConfirm != null && Convert.ToInt16(printConfirm.Value) == 1) return null;
                    else if (printConfirm != null && Convert.ToInt16(printConfirm.Value) == -1) return null;
                    else
                    {
                        var printService = new PrinterService(StationId);
                        return printService.PrintCreditPayReceipt(orderModel);
                    }
                });
            // The drawer task is not awaited, so its outcome never changes the response. It opens
            // the drawer only when the committed transaction's tender type is 1.
            Task.Run(() =>
                {
                    if (orderModel.OrderTransaction.TenderType == 1)
                    {
                        var device = new Repository.Devices.CashDrawerRepository(Request);
                        device.OpenDrawer();
                    }
                });
            if (printTask != null)
            {
                try
                {
                    // The response waits for printing to finish or fail.
                    printTask.Wait();
                }
                catch (Exception)
                {
                    // payment already committed; a receipt failure must not report the payment as failed
                }
            }
            return ResponseBuilder.WithRouter(Router).Success(orderModel);
        }
        catch (Exception e)
        {
            // The 402 error still returns the order data so the caller keeps the order state.
            return ResponseBuilder.WithRouter(Router).WithCode(402).WithData(orderModel).Error(e.Message);
        }
    }

    public string Refund()
    {
        var houseAccountTransaction = SerializeData.DeserializeObject<TransactionModel>(Data);
        houseAccountTransaction.OperatorId = UserId;
        houseAccountTransaction.ShiftId = ShiftId;
        
        var toggleParameters = DB.MySqlORM.DB.Select<SettingParameters>().ToList();
        // The amount is made positive, so a body amount of -20 is processed as 20.
        houseAccountTransaction.Amount = Math.Abs(houseAccountTransaction.Amount);

        var station = DB.MySqlORM.DB.Select<SettingStations>().Where(t=>t.Id == houseAccountTransaction.StationId).ToOne();
        if (station == null)
            return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
        if (!DB.CSRedisORM.DB.Exists(houseAccountTransaction.RedisId))
            return ResponseBuilder.WithRouter(Router).Error("No Order Found");
        if (!string.IsNullOrEmpty(station.Terminal))
        {
            var deviceTerminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == station.Terminal).ToOne();
            houseAccountTransaction.Terminal = deviceTerminal;
            houseAccountTransaction.IsStandAlone = deviceTerminal.IsStandAlone;
        }
        if(houseAccountTransaction.Amount < 0 )
        {
            throw new InvalidOperationException("Payment Amount Cannot Be Negative");
        }
        var paymentService = new TransactionService(houseAccountTransaction);
        // OrderId for the service comes from a newly constructed OrderLists, not from the Redis
        // order.
        var order = new OrderLists();
        // A failed Execute rolls back and throws InvalidOperationException. Unlike Pay, nothing
        // here catches it, so it propagates to the caller.
        DB.MySqlORM.DB.Transaction(() =>
            {
                paymentService.OrderId = order.Id;
                var transaction = paymentService.Execute();
                if (transaction == null || transaction.Id == null || string.IsNullOrEmpty(transaction.Id))
                {
                    throw new InvalidOperationException(transaction == null ? "Transaction Not Found" : transaction.Notes);
                }
            });
        // Success returns no data.
        return ResponseBuilder.WithRouter(Router).Success(null);
    }

    public string Void()
    {
        var transaction = SerializeData.DeserializeObject<TransactionModel>(Data);
        var entity = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == transaction.Id).ToOne();
        transaction.OperatorId = UserId;
        // The body is turned into a void request: status and type are set to Void, and TransRefId
        // points back at the original transaction's Id.
        transaction.Status = (sbyte)TransactionEnums.StatusCode.Void;
        transaction.TransType = (sbyte)TransactionEnums.TransactionType.Void;
        transaction.TransRefId = transaction.Id;
        transaction.ShiftId = ShiftId;
        var station = DB.MySqlORM.DB.Select<SettingStations>().Where(t=>t.Id == transaction.StationId).ToOne();
        if (station == null)
            return ResponseBuilder.WithRouter(Router).Error("Station Not Found");
        if (transaction == null)
            return ResponseBuilder.WithRouter(Router).Error("Transaction Not Found");
        // A null or "0" TerminalId means no terminal is attached.
        if (transaction.TerminalId != null && transaction.TerminalId != "0")
        {
            var deviceTerminal = MySqlORM.DB.Select<DeviceTerminals>().Where(t => t.Id == transaction.TerminalId).ToOne();
            transaction.Terminal = deviceTerminal;
            transaction.IsStandAlone = deviceTerminal.IsStandAlone;
        }
        var voidPayment = new TransactionService(transaction);
        var result = voidPayment.Execute();
        // On failure, the service result's Notes become the error message.
        if (result == null || result.Id == null || string.IsNullOrEmpty(result.Id)) return ResponseBuilder.WithRouter(Router).Error(result.Notes);
        else
        {
            if (transaction != null && transaction.Id != null)
                MySqlORM.DB.Update<Transactions>().Set(t => t.Status == (sbyte)TransactionEnums.StatusCode.Void).Where(t => t.Id == transaction.Id).ExecuteAffrows();
            return ResponseBuilder.WithRouter(Router).Success(null);
        }
    }
}
