/*
 * Serves order requests, one request per instance. The constructor copies the request's body,
 * router, query parameters and station into properties, and each public method reads them, does
 * its work and returns a response string from the shared ResponseBuilder. Most handlers
 * deserialize Data into an OrderModel and pass it to a new OrderService or PrinterService, while
 * GetOne and GetRefundSummary read Data as a bare order id. Queries go to the relational database
 * through FreeSql via MySqlORM.DB, and some orders are also written to the CSRedisORM.DB key-value
 * store with an expiry. QuickAddOrder keeps a static map of imported order ids that all instances
 * share.
 */
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using System.Collections.Specialized;
using NetCoreServer;
using System.Web;

namespace telviRo.Repository.Orders;

public class OrderRepository
{
    /// <summary>
    /// Built once in the constructor with the request's recall value and station, so every response
    /// from this instance carries them; each handler adds the router before Success or Error.
    /// </summary>
    private ResponseBuilder ResponseBuilder { get; set; }
    /// <summary>
    /// Raw request body as a string. Most handlers parse it as an OrderModel JSON document, but
    /// GetOne and GetRefundSummary use it directly as an order id.
    /// </summary>
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    /// <summary>
    /// URL-style query string such as "page=2&amp;perpage=20&amp;filter=...", parsed by GetAll,
    /// SearchOrderByTransaction and GetRefund.
    /// </summary>
    public string? Parameters { get; set; }
    public string? Recall { get; set; }
    /// <summary>
    /// Never null after construction: a missing station becomes an empty string, so station-based
    /// keys and services always get a value.
    /// </summary>
    public string StationId { get; set; }
    public string ShiftId { get; set; }
    public bool IsLogin { get; set; }
    public List<string> IgnoreLogin { get; set; } = new List<string>();

    public TcpSession TcpSession { get; set; }

    /// <summary>
    /// Static, so shared by every instance and request. It maps an incoming order id to the time
    /// QuickAddOrder imported it, and it is created lazily on first use. Entries older than one day
    /// are pruned on each QuickAddOrder call.
    /// </summary>
    public static Dictionary<string, DateTime> SyncOrderIds { get; set; }

    /// <summary>
    /// Copies the request fields into properties and prepares the ResponseBuilder before any
    /// handler runs. Handlers rely on these properties and not on the request object.
    /// </summary>
    public OrderRepository(RequestModel request)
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
        ShiftId = request.ShiftId;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty)
            .SetStation(StationId);
    }

    /// <summary>
    /// 获取订单信息
    /// </summary>
    public string GetOne()
    {
        // The body here is the order id itself, not JSON.
        var id = Data;

        // Eager-loads everything OrderService.GetOne needs to build the full model: line items,
        // transactions with their tips, the house account member and the customer. ToOne yields
        // null when no row matches.
        var order = MySqlORM.DB
            .Select<OrderLists>()
            .Where(order => order.Id == id)
            .IncludeMany(order => order.Items)
            .IncludeMany(order => order.TransactionList, then => then
                .IncludeMany(t => t.Tips)
            )
            .Include(order => order.HouseAccountMember)
            .Include(order => order.Customer)
            .ToOne();

        if (order != null)
        {
            // Maps the loaded entity and its related rows into the OrderModel shape returned to
            // the caller.
            var orderService = new OrderService();
            var orderModel = orderService.GetOne(order);
            return ResponseBuilder
                .WithRouter(Router)
                .Success(orderModel);
        }

        return ResponseBuilder
            .WithRouter(Router)
            .Error("Get Order Failed");
    }

    /// <summary>
    /// Same query and mapping as the public GetOne, but takes the id as an argument and returns the
    /// model or null instead of a response string. Print uses it to reload the last receipt's
    /// order.
    /// </summary>
    private OrderModel GetOne(string id)
    {
        var order = MySqlORM.DB.Select<OrderLists>()
            .Where(order => order.Id == id)
            .IncludeMany(order => order.Items)
            .IncludeMany(order => order.TransactionList, then => then
                .IncludeMany(t => t.Tips)
            )
            .Include(order => order.HouseAccountMember)
            .Include(order => order.Customer)
            .ToOne();

        if (order != null)
        {
            var orderService = new OrderService();
            var orderModel = orderService.GetOne(order);
            return orderModel;
        }

        return null;
    }

    /// <summary>
    /// Deserializes the order, lets OrderService attach the notes it carries, and returns the
    /// service's result.
    /// </summary>
    public string BindNotes()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.BindNotes(orderModel);
        return ResponseBuilder
            .WithRouter(Router)
            .Success(order);
    }

    /// <summary>
    /// Same pattern as BindNotes, but OrderService attaches the customer given in the model.
    /// </summary>
    public string BindCustomer()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.BindCustomer(orderModel);
        return ResponseBuilder
            .WithRouter(Router)
            .Success(order);
    }

    /// <summary>
    /// 查询订单列表
    /// </summary>
    public string GetAll()
    {
        try
        {
            // Stays null when no filter parameter is sent, and the pattern check below then skips
            // filtering.
            DynamicFilterInfo filter = null;
            NameValueCollection parameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // A missing or non-numeric page becomes 0, which turns paging off and returns every
            // matching row; perpage defaults to 10.
            var page = int.TryParse(parameters.Get("page"), out var p) ? p : 0;
            var perpage = int.TryParse(parameters.Get("perpage"), out var size) ? size : 10;
            var filterString = parameters.Get("filter");
            if (filterString != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);

            var query = MySqlORM.DB.Select<OrderLists>();
            // Applies the dynamic filter only when it has at least one child condition, so an
            // empty filter object matches all orders.
            if (filter is { Filters.Count: > 0 })
            {
                query.WhereDynamicFilter(filter);
            }

            // Counted before Page is applied, so total is the full filtered count. With page=2 and
            // perpage=10, total might be 35 while only rows 11 to 20 come back.
            query.Count(out var total);
            // FreeSql page numbers start at 1. A zero or negative page or perpage skips paging
            // entirely.
            if (page > 0 && perpage > 0) query.Page(page, perpage);

            query.Include(u => u.Operator);
            query.IncludeMany(order => order.TransactionList, then => then
                .IncludeMany(t => t.Tips)
            );

            // Newest first, assuming ids grow with insertion order; this also keeps page
            // boundaries stable between calls.
            query.OrderByDescending(c => c.Id);

            var orderList = query.ToList();

            // WithTotal lets the client size its pager from the unpaged count.
            var json = ResponseBuilder.WithRouter(Router)
                .WithTotal(total)
                .Success(orderList);
            return json;
        }
        catch (Exception ex)
        {
            // Any failure in parsing the parameters or running the query is logged and returned as
            // an Error response, not thrown.
            LogRecorder.WriteLog(ex.Message);
            var json = ResponseBuilder.WithRouter(Router)
                .Error(ex.Message);
            return json;
        }
    }

    /// <summary>
    /// Finds orders through their transactions. The filter is applied to Transactions, not
    /// OrderLists. The order ids found are then used to load and page the orders.
    /// </summary>
    public string SearchOrderByTransaction()
    {
        try
        {
            DynamicFilterInfo filter = null;
            NameValueCollection parameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var page = int.TryParse(parameters.Get("page"), out var p) ? p : 0;
            var perpage = int.TryParse(parameters.Get("perpage"), out var size) ? size : 10;
            var filterString = parameters.Get("filter");
            if (filterString != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);

            var queryTransaction = MySqlORM.DB.Select<Transactions>();
            if (filter is { Filters.Count: > 0 })
            {
                queryTransaction.WhereDynamicFilter(filter);
            }

            // Only transactions with status 1 count. Others never lead to their order.
            queryTransaction.Where(t => t.Status == 1);

            // Grouping by OrderId collapses several matching transactions of one order into a
            // single id, so each order appears once.
            queryTransaction.GroupBy(c => c.OrderId);

            queryTransaction.OrderByDescending(c => c.Id);

            // Projects to just the order ids. These run as a separate first query and are then
            // used in an IN condition below.
            var transactions = queryTransaction.ToList(t => t.OrderId);

            // An empty id list matches no orders, so the result is an empty page.
            var query = MySqlORM.DB.Select<OrderLists>().Where(o => transactions.Contains(o.Id));


            query.Count(out var total);
            // Paging works as in GetAll: page 0 or an absent page returns all matching orders.
            if (page > 0 && perpage > 0) query.Page(page, perpage);

            query.Include(u => u.Operator);

            query.OrderByDescending(c => c.Id);

            var orderList = query.ToList();

            var json = ResponseBuilder.WithRouter(Router)
                .Success(orderList);
            return json;
        }
        catch (Exception ex)
        {
            LogRecorder.WriteLog(ex.Message);
            var json = ResponseBuilder.WithRouter(Router)
                .Error(ex.Message);
            return json;
        }
    }


    /// <summary>
    /// Uses the same service call as HoldOrder but passes an empty station id in place of the
    /// session's station, and returns the service's result.
    /// </summary>
    public string ClearOrder()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.HoldOrder(orderModel, "");
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string HoldOrder()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        // The value returned by HoldOrder is sent back as the hold count for this station.
        var holdCount = orderService.HoldOrder(orderModel, StationId);
        return ResponseBuilder.WithRouter(Router)
            .Success(holdCount);
    }

    public string GetHoldOrderByKey()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        // Looks up held orders that match the key data carried in the posted model.
        var orderModels = orderService.GetHoldOrderByKey(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(orderModels);
    }

    public string GetHoldCount()
    {
        var orderService = new OrderService();
        // Count and list below are both scoped to the session's StationId, which is an empty
        // string if the request had none.
        var holdCount = orderService.GetHoldCount(StationId);
        return ResponseBuilder.WithRouter(Router)
            .Success(holdCount);
    }

    public string GetHoldOrders()
    {
        var orderService = new OrderService();
        var holdOrders = orderService.GetHoldOrders(StationId);
        return ResponseBuilder.WithRouter(Router)
            .Success(holdOrders);
    }

    public string Create()
    {
        var orderService = new OrderService();
        // Starts a new order for this user and station through the service and returns the created
        // model.
        var orderModel = orderService.CreateRedisOrder(UserId, StationId);
        return ResponseBuilder.WithRouter(Router)
            .Success(orderModel);
    }

    /// <summary>
    /// The item handlers below all follow one pattern: deserialize the posted order, let
    /// OrderService change it, and return the service's result unchanged.
    /// </summary>
    public string AddItem()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.AddItem(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string ChangeItemPrice()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.ChangeItemPrice(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string ChangeItemWeight()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.ChangeItemWeight(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string ChangeItemUnit()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.ChangeItemUnit(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    /// <summary>
    /// Imports an order built elsewhere. It creates a fresh cached order, writes it and its items
    /// to the database, stores it in the key-value store, and records the incoming id so repeated
    /// posts within a day do not import it again.
    /// </summary>
    public string QuickAddOrder()
    {
        if (SyncOrderIds == null)
            SyncOrderIds = new Dictionary<string, DateTime>();

        var orderModel = Data.DeserializeObject<OrderModel>();
        // Snapshot the expired keys first, because removing entries while enumerating the
        // dictionary would throw. An entry recorded 25 hours ago is removed, and one from 23 hours
        // ago stays.
        var expiredIds = SyncOrderIds
            .Where(i => (DateTime.Now - i.Value) > TimeSpan.FromDays(1))
            .ToList();

        foreach (var i in expiredIds)
        {
            SyncOrderIds.Remove(i.Key);
        }

        // Duplicate import: the posted model is echoed back and nothing is written. The key is the
        // sender's order id, not the database id created below.
        if (SyncOrderIds.ContainsKey(orderModel.Order.Id))
            return ResponseBuilder.WithRouter(Router).Success(orderModel);

        var orderService = new OrderService();
        // The new order gets its own RedisId, and that id later becomes the store key and the
        // row's RedisKey.
        var order = orderService.CreateRedisOrder();
        order.Order.OperatorId = orderModel.Order.OperatorId;
        order.Order.CustomerId = orderModel.Order.CustomerId;
        order.Order.Subtotal = orderModel.Order.Subtotal;
        order.Order.Tax = orderModel.Order.Tax;
        order.Order.AdjustFee = orderModel.Order.AdjustFee;
        order.Order.Total = orderModel.Order.Total;
        order.Order.TotalPaid = orderModel.Order.TotalPaid;
        order.Order.OrderDiscount = orderModel.Order.OrderDiscount;
        order.Order.ItemDiscount = orderModel.Order.ItemDiscount;
        order.Order.StationId = orderModel.Order.StationId;
        order.Order.Notes = orderModel.Order.Notes;
        order.Order.StationId = orderModel.Order.StationId;
        // Status, hold flag, shift and house account are forced to fixed values. The sender's
        // Status becomes PaymentStatus, with 0 when absent.
        order.Order.Status = 1;
        order.Order.IsHoldPayment = 0;
        order.Order.PaymentStatus = orderModel.Order.Status ?? 0;
        order.Order.ShiftId = "0";
        order.Order.HouseAccount = "";
        // Assigns the same list object, so items changed in the loop below are also seen through
        // orderModel.
        order.Order.Items = orderModel.Order.Items;

        var dbOrder = new OrderLists();
        dbOrder.OperatorId = order.Order.OperatorId;
        dbOrder.CustomerId = order.Order.CustomerId;
        dbOrder.Subtotal = order.Order.Subtotal;
        dbOrder.Tax = order.Order.Tax;
        dbOrder.AdjustFee = order.Order.AdjustFee;
        dbOrder.Total = order.Order.Total;
        dbOrder.TotalPaid = order.Order.TotalPaid;
        dbOrder.OrderDiscount = order.Order.OrderDiscount;
        dbOrder.ItemDiscount = order.Order.ItemDiscount;
        dbOrder.StationId = order.Order.StationId;
        dbOrder.Notes = order.Order.Notes;
        dbOrder.StationId = order.Order.StationId;
        // Status was just set to 1, so the fallback of 1 is only a guard against null.
        dbOrder.Status = order.Order.Status ?? 1;
        dbOrder.IsHoldPayment = order.Order.IsHoldPayment;
        dbOrder.PaymentStatus = order.Order.PaymentStatus;
        dbOrder.RedisKey = order.RedisId;
        dbOrder.ShiftId = order.Order.ShiftId;
        dbOrder.HouseAccount = order.Order.HouseAccount;
        var dbOrderRepo = MySqlORM.DB.GetRepository<OrderLists>();
        // The row is written before its items, because each item needs the generated order id as
        // its OrderId.
        var orderEntity = dbOrderRepo.InsertOrUpdate(dbOrder);
        order.Order.Id = orderEntity.Id;
        // Timestamps come from the sender and are set on the cached order only after the row is
        // written, so the row's own values come from the ORM or database defaults.
        order.Order.CreatedAt = orderModel.Order.CreatedAt;
        order.Order.UpdatedAt = orderModel.Order.UpdatedAt;
        // Each item is written as its own row, one database call per item. The item's Id is then
        // set from the new row, and that change shows through orderModel because the list is
        // shared.
        foreach (var item in order.Order.Items)
        {
            var dbOrderItem = new OrderItems();
            dbOrderItem.DepartmentId = item.DepartmentId;
            dbOrderItem.OrderId = orderEntity.Id;
            dbOrderItem.CategoryId = item.CategoryId;
            dbOrderItem.BrandId = item.BrandId;
            dbOrderItem.Name = item.Name;
            dbOrderItem.ItemType = (int)item.ItemType;
            dbOrderItem.ItemId = item.ItemId;
            dbOrderItem.SkuCode = item.SkuCode;
            dbOrderItem.BottleDeposit = item.BottleDepositAmount;
            dbOrderItem.IsDiscountable = item.IsDiscountable;
            dbOrderItem.Discountvalue = item.DiscountValue;
            dbOrderItem.IsEbt = item.IsEbt;
            dbOrderItem.IsTaxFree = item.IsTaxFree;
            dbOrderItem.Sort = item.Sort;
            dbOrderItem.Price = item.Price;
            // SkuCost is converted to decimal for the Cost column. Convert.ToDecimal turns a null
            // into 0 and throws on an unparsable string.
            dbOrderItem.Cost = Convert.ToDecimal(item.SkuCost);
            dbOrderItem.Tax = item.Tax;
            dbOrderItem.Quantity = item.Quantity;
            dbOrderItem.Total = item.Total;
            dbOrderItem.Discountvalue = item.DiscountValue;
            dbOrderItem.Discount = item.Discount;
            dbOrderItem.Status = item.Status;
            dbOrderItem.Promotion = item.PromotionDiscount;
            dbOrderItem.Notes = item.Notes;
            var dbOrderItemRepo = MySqlORM.DB.GetRepository<OrderItems>();
            var itemEntity = dbOrderItemRepo.InsertOrUpdate(dbOrderItem);
            item.Id = itemEntity.Id;
        }


        // The cached copy carries the database ids set above and expires after the configured
        // number of days.
        CSRedisORM.DB.Set(order.RedisId, order);
        CSRedisORM.DB.Expire(order.RedisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));

        // Recorded only after every write succeeds, so an import that fails partway can be
        // retried. Add would throw if the id were already present, but the check above prevents
        // that.
        SyncOrderIds.Add(orderModel.Order.Id, DateTime.Now);

        // Returns the posted model, which now carries the new item ids but still holds the
        // sender's order id.
        return ResponseBuilder.WithRouter(Router)
            .Success(orderModel);
    }

    /// <summary>
    /// Parses scale barcodes on the posted items. It returns one result per item that has a
    /// barcode, in item order, or an empty list when there are no items.
    /// </summary>
    public string CheckBarcode()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();

        var scaleBarcodes = new List<ScaleBarcodeModel>();
        if (orderModel.Order != null && orderModel.Order.Items != null && orderModel.Order.Items.Any())
        {
            // An empty format object is used unless the ScaleBarcodeFormat setting is present and
            // enabled.
            var format = new SettingScaleBarcodeFormats();

            var param = MySqlORM.DB.Select<SettingParameters>()
                .Where(b => b.Key == "ScaleBarcodeFormat")
                .ToOne();

            // The setting's Value holds the id of the SettingScaleBarcodeFormats row to use. A
            // Status other than 1 keeps the empty default.
            if (param != null && param.Status == 1)
            {
                format = MySqlORM.DB.Select<SettingScaleBarcodeFormats>()
                    .Where(b => b.Id == param.Value)
                    .ToOne();
            }

            foreach (var item in orderModel.Order.Items)
            {
                var service = new OrderService();
                // Items without a barcode are skipped and add no entry, so the result can be
                // shorter than the item list.
                if (item.Barcode == null) continue;
                var scaleBarcode = service.CheckBarcode(item.Barcode, format, orderModel);
                scaleBarcodes.Add(scaleBarcode);
            }
        }

        var json = ResponseBuilder.WithRouter(Router)
            .Success(scaleBarcodes);
        return json;
    }

    /// <summary>
    /// Adding a coupon and the add, exchange and lookup handlers below use the same deserialize,
    /// call the service, return pattern.
    /// </summary>
    public string AddCoupon()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.AddCoupon(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string AddItemByBarcode()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.AddItemByBarcode(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string AddItemBySkuId()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.AddItemBySkuId(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string AddExchangeItemByBarcode()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.AddExchangeItemByBarcode(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string AddExchangeItemBySkuId()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.AddExchangeItemBySkuId(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string GetItemByBarcode()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.GetItemByBarcode(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }


    public string EditItem()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.EditItem(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }


    /// <summary>
    /// The order-level discount calls the service's OrderDiscount, and the item-level discount
    /// below calls ItemDiscount.
    /// </summary>
    public string DiscountOrder()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.OrderDiscount(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string DiscountItem()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.ItemDiscount(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    /// <summary>
    /// 作废订单
    /// </summary>
    public string Void()
    {
        // Hands the whole posted order to OrderService.Void and returns its result.
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        var order = orderService.Void(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    /// <summary>
    /// 打印小票
    /// </summary>
    public string Print()
    {
        OrderModel orderModel = null;
        // With a body, the posted order is printed as it is. With an empty body, the station's
        // last receipt is reprinted.
        if (!string.IsNullOrEmpty(Data)) orderModel = Data.DeserializeObject<OrderModel>();
        if (string.IsNullOrEmpty(Data))
        {
            // The key holds the last printed order id for this station; for station "3" the key is
            // "last_receipt_3". A missing value throws, not returning an Error response.
            var receipt = CSRedisORM.DB.Get<string>($"last_receipt_{StationId}");
            if (string.IsNullOrEmpty(receipt)) throw new InvalidOperationException("Order Not Found");
            // Reloads the full order from the database so the reprint shows its stored state.
            orderModel = GetOne(receipt);
        }

        // Printer settings are resolved per station, so receipts go to the session's station
        // printer.
        var printerService = new PrinterService(StationId);
        var order = printerService.PrintReceipt(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string Email()
    {
        // Emails the receipt for the posted order through the station's PrinterService.
        var orderModel = Data.DeserializeObject<OrderModel>();
        var printerService = new PrinterService(StationId);
        var order = printerService.EmailReceipt(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string GetRefundSummary()
    {
        // As in GetOne, the body is the order id.
        var id = Data;
        var orderRefundSummaries = MySqlORM.DB.Select<OrderItemRefundSummary>()
            .Where(order => order.OrderId == id).ToList();

        var orderItemRefunds = MySqlORM.DB.Select<OrderItemRefunds>()
            .Where(order => order.OrderId == id).ToList();

        var model = new RefundItemModel();
        // Full-refund status is read from the first summary row. With no summaries the model keeps
        // its default value.
        if (orderRefundSummaries.Any())
            model.IsFullRefund = orderRefundSummaries.First().IsFullRefund;

        model.OrderItemRefundSummary = orderRefundSummaries;
        model.OrderItemRefunds = orderItemRefunds;

        return ResponseBuilder.WithRouter(Router)
            .Success(model);
    }

    public string SetHouseAccount()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        // OrderService returns the updated model, which replaces the posted one in the response.
        orderModel = orderService.SetHouseAccount(orderModel);

        return ResponseBuilder.WithRouter(Router)
            .Success(orderModel);
    }

    public string SetTaxFree()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        orderModel = orderService.SetTaxFree(orderModel);

        return ResponseBuilder.WithRouter(Router)
            .Success(orderModel);
    }

    public string SetHoldPayment()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        // Nothing to update without an order id, so the posted model is echoed back as a success.
        if (orderModel.Order == null || string.IsNullOrEmpty(orderModel.Order.Id))
            return ResponseBuilder.WithRouter(Router)
                .Success(orderModel);
        // Updates only the IsHoldPayment column of that one order; in FreeSql's Set the ==
        // expression is read as the column assignment. The affected-row count is not used, so a
        // missing order still returns success.
        var result = MySqlORM.DB.Update<OrderLists>()
            .Set(o => o.IsHoldPayment == orderModel.Order.IsHoldPayment)
            .Where(o => o.Id == orderModel.Order.Id)
            .ExecuteAffrows();


        return ResponseBuilder.WithRouter(Router)
            .Success(orderModel);
    }

    public string HoldOrderReceipt()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        // Checks the station named inside the posted order, not the session's StationId. An
        // unknown station ends with an Error response before the service is called.
        var station = MySqlORM.DB.Select<SettingStations>()
            .Where(t => t.Id == orderModel.Order.StationId)
            .ToOne();
        if (station == null)
            return ResponseBuilder.WithRouter(Router)
                .Error("Station Not Found");

        var orderService = new OrderService();
        var order = orderService.HoldOrderReceipt(orderModel);

        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string ReOrder()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        // Same station check as HoldOrderReceipt, then the service copies the posted order into a
        // new cached order.
        var station = MySqlORM.DB.Select<SettingStations>()
            .Where(t => t.Id == orderModel.Order.StationId)
            .ToOne();
        if (station == null)
            return ResponseBuilder.WithRouter(Router)
                .Error("Station Not Found");

        var orderService = new OrderService();
        var order = orderService.CloneRedisOrder(orderModel);

        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string SaveOrder()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        // Same station check again before OrderService saves the posted order.
        var station = MySqlORM.DB.Select<SettingStations>()
            .Where(t => t.Id == orderModel.Order.StationId)
            .ToOne();
        if (station == null)
            return ResponseBuilder.WithRouter(Router)
                .Error("Station Not Found");

        var orderService = new OrderService();
        var order = orderService.SaveOrder(orderModel);

        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string GetRefund()
    {
        // Filtered like GetAll, but with no paging or count: every matching refund row is
        // returned.
        DynamicFilterInfo filter = null;
        NameValueCollection parameters = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        var filterString = parameters.Get("filter");
        if (filterString != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterString);

        var query = MySqlORM.DB.Select<OrderItemRefunds>();
        if (filter is { Filters.Count: > 0 })
        {
            query = query.WhereDynamicFilter(filter);
        }

        var list = query.ToList();

        return ResponseBuilder.WithRouter(Router)
            .Success(list);
    }

    /// <summary>
    /// 计算当前订单
    /// </summary>
    public string CalculateOrder()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        // Recalculates the posted order's totals through OrderService and returns the result.
        var order = new OrderService().CalculateOrder(orderModel, 0);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string CalculateItem()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        // Recalculates the posted item values through OrderService and returns the result.
        var order = new OrderService().CalculateItem(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(order);
    }

    public string SendToKitchen()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var printerService = new PrinterService(StationId);
        // Only prints. The response carries no data.
        printerService.PrintKitchen(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(null);
    }

    public string CollectPoint()
    {
        var orderModel = Data.DeserializeObject<OrderModel>();
        var orderService = new OrderService();
        // Returns the points OrderService computes for the posted order.
        var point = orderService.CollectPointFromOrder(orderModel);
        return ResponseBuilder.WithRouter(Router)
            .Success(point);
    }

    // 查询金额的CDB
    public string GetRefundCdp(decimal amount)
    {
        var cdpAmount = 0.00M;

        if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0.00M)
        {
            // Modes 0 and 1 compute amount × (1 + rate) − amount, which equals amount × rate. For
            // 2.49 at rate 0.05 that is 0.1245, rounded to 0.125 here.
            if (ParameterCache.IsItemPriceWithCdp == 0)
            {
                //相加
                cdpAmount = amount * (1.000M + ParameterCache.CdpRate) - amount;
                cdpAmount = Math.Round(cdpAmount, 3, MidpointRounding.AwayFromZero);
            }

            if (ParameterCache.IsItemPriceWithCdp == 1)
            {
                //显示税金总计
                cdpAmount = amount * (1.000M + ParameterCache.CdpRate) - amount;
                cdpAmount = Math.Round(cdpAmount, 3, MidpointRounding.AwayFromZero);
            }

            if (ParameterCache.IsItemPriceWithCdp == 2)
            {
                //计算百分比
                cdpAmount = amount * ParameterCache.CdpRate;
                cdpAmount = Math.Round(cdpAmount, 3, MidpointRounding.AwayFromZero);
            }
            // Mode 3 treats the configured rate as a fixed amount, whatever the sum.
            if (ParameterCache.IsItemPriceWithCdp == 3)
            {
                cdpAmount = ParameterCache.CdpRate;
            }


            //四舍五入保留2位小数
            cdpAmount = Math.Round(cdpAmount, 2, MidpointRounding.AwayFromZero);
        }

        return ResponseBuilder.WithRouter(Router)
            .Success(cdpAmount);
    }
}
