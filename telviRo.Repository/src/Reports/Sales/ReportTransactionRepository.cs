/*
 * Builds sales and transaction report responses from the query parameters of one request. The
 * constructor copies the request fields and prepares a ResponseBuilder with the recall value and
 * station. Each report method parses Parameters as a URL query string and deserializes its
 * optional "filter" JSON into a FreeSql DynamicFilterInfo. It applies that filter to its main
 * queries, loads the rows into memory and aggregates them with LINQ by status, payment status or
 * tender type. It returns the JSON text from ResponseBuilder.WithRouter(Router).Success, using
 * only the values the constructor stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DB = telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;

namespace telviRo.Repository.Reports.Sales;

public class ReportTransactionRepository
{
	/// <summary>
	/// Created once per instance in the constructor and shared by every report method, so the
	/// recall and station set there appear in each response this instance builds.
	/// </summary>
	private ResponseBuilder ResponseBuilder { get; set; }
	public string Data { get; set; }
	public string Key { get; set; }
	public string Token { get; set; }
	public string UserId { get; set; }
	public string Router { get; set; }
	public string Parameters { get; set; }
	public bool IsLogin { get; set; } = false;
	public string StationId { get; set; }

	public List<string> IgnoreLogin { get; set; } = new List<string>();

	/// <summary>
	/// 构造，进行初始化数据
	/// </summary>
	/// <param name="request"></param>
	/// <exception cref="InvalidOperationException"></exception>
	public ReportTransactionRepository(RequestModel request)
	{
		if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
			throw new InvalidOperationException("Login Failed");

		// A request without a body leaves Data null rather than an empty string.
		this.Data = request.Body?.ToString();
		this.Key = request.Key;
		this.Token = request.Token;
		this.Router = request.Router;
		this.Parameters = request.Parameters;
		this.UserId = request.UserId;
		// A missing station becomes an empty string, so SetStation below always receives a
		// non-null value.
		this.StationId = request.StationId ?? String.Empty;

		this.ResponseBuilder = new ResponseBuilder();
		// The builder calls are fluent, so both settings apply to the same ResponseBuilder
		// instance kept in the property.
		this.ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(this.StationId);
	}

    #region Summary
    /// <summary>
    /// 獲取交易Summary資料
    /// </summary>
    /// <returns></returns>
    public string GetSummary()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        // A null Parameters is parsed as an empty query, so Get returns null, no filter is built
        // and every query below runs unfiltered.
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        // The same DynamicFilterInfo is applied to four different entity queries, so each filter
        // field is resolved against OrderLists, OrderBottleReturn, LotteryTransactions and
        // GiftCardTransactions in turn.
        var select = DB.MySqlORM.DB.Select<OrderLists>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        select
            .IncludeMany(order => order.TransactionList, then => then.Where(t => t.Status == (int)GlobalEnums.Status.Enable))
            .IncludeMany(order => order.OrderWithExchangeItems, then => then.Where(s => s.Status == (int)GlobalEnums.Status.Enable));

        var orders = select.ToList();
        var _bottleReturn = DB.MySqlORM.DB.Select<OrderBottleReturn>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            _bottleReturn.WhereDynamicFilter(dynamicFilterInfo);
        }
        var bottleReturns = _bottleReturn.ToList();

        var _lottery = DB.MySqlORM.DB.Select<LotteryTransactions>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            _lottery.WhereDynamicFilter(dynamicFilterInfo);
        }
        var lotteryTs = _lottery.ToList();

        var _giftCardTransaction = DB.MySqlORM.DB.Select<GiftCardTransactions>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            _giftCardTransaction.WhereDynamicFilter(dynamicFilterInfo);
        }
        var giftCardTransactions = _giftCardTransaction.ToList();

        var o = new JObject();
        // AdjustFee is summed over every loaded order, including voided and unpaid ones, while the
        // money totals below count only enabled orders whose payment is complete.
        o.Add("AdjustFee", orders.Sum(o => o.AdjustFee));
        // Tax is reported net of the adjustment fee: an order with Tax 8 and AdjustFee 2 adds 6.
        o.Add("Tax", orders.Where(o => o.Status == (int)GlobalEnums.Status.Enable).Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete).Sum(t => t.Tax - t.AdjustFee));
        o.Add("Subtotal", orders.Where(o => o.Status == (int)GlobalEnums.Status.Enable).Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete).Sum(t => OrderService.CaculateByCdpType(t.Subtotal, t.CDP, true)));
        o.Add("ItemDiscount", orders.Where(o => o.Status == (int)GlobalEnums.Status.Enable).Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete).Sum(t => t.ItemDiscount));
        o.Add("OrderDiscount", orders.Where(o => o.Status == (int)GlobalEnums.Status.Enable).Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete).Sum(t => t.OrderDiscount));
        o.Add("CDP", orders.Where(o => o.Status == (int)GlobalEnums.Status.Enable).Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete).Sum(t => t.CDP));
        // Only positive SDP values are summed, so negative SDP rows do not reduce the figure.
        o.Add("SDP", orders
            .Where(o => o.Status == (int)GlobalEnums.Status.Enable)
            .Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete)
            .Where(o => o.SDP > 0)
            .Sum(t => t.SDP));
        // Total runs the order through OrderService.CaculateByCdpType with the whole order and
        // false, then subtracts AdjustFee, matching the net treatment used for Tax.
        o.Add("Total",
            orders.Where(o => o.Status == (int)GlobalEnums.Status.Enable)
                .Where(o => o.PaymentStatus == (int)GlobalEnums.PaymentStatus.Complete)
                .Sum(t => OrderService.CaculateByCdpType(t.Total, t, false) - t.AdjustFee));
        // OrderCount counts every order that passed the filter, whatever its status or payment
        // status.
        o.Add("OrderCount", orders.Count());
        o.Add("VoidOrderCount", orders.Count(o => o.Status == (int)GlobalEnums.Status.Disable));
        // VoidOrderAmount uses the raw Total of disabled orders, without the CDP calculation
        // applied to the Total figure.
        o.Add("VoidOrderAmount", orders.Where(o => o.Status == (int)GlobalEnums.Status.Disable).Sum(t => t.Total));
        o.Add("GiftCardSale", giftCardTransactions.Where(g => g.Type == (int)GlobalEnums.GiftCardTransactionType.Sales).Sum(t => t.Transaction));
        o.Add("GiftCardPaid", giftCardTransactions.Where(g => g.Type == (int)GlobalEnums.GiftCardTransactionType.Sales).Sum(t => t.Sales));
        o.Add("GiftCardRedeem", giftCardTransactions.Where(g => g.Type == (int)GlobalEnums.GiftCardTransactionType.Redeem).Sum(t => t.Transaction));
        o.Add("LotteryIn", lotteryTs.Where(g => g.TransactionType == (int)GlobalEnums.LotteryTransactionType.In).Sum(t => t.Total));
        o.Add("LotteryOut", lotteryTs.Where(g => g.TransactionType == (int)GlobalEnums.LotteryTransactionType.Out).Sum(t => t.Total));
        o.Add("BottleReturn", bottleReturns.Sum(b => b.Amount));
        // Unpaid covers enabled, incomplete orders without a house account: an order with Total 50
        // and enabled payments of 20 and 10 contributes 20.
        o.Add("Unpaid", orders
            .Where(o => o.Status == (int)GlobalEnums.Status.Enable)
            .Where(o => o.PaymentStatus != (int)GlobalEnums.PaymentStatus.Complete)
            .Where(o => string.IsNullOrEmpty(o.HouseAccount))
            .Sum(o => o.Total - o.TransactionList.Sum(t => t.ApproveAmount)));
        // This query is not restricted by the dynamic filter, so the house account figures cover
        // every enabled, incomplete house account order, and its included TransactionList has no
        // status condition.
        var orderByHouseAccount = DB.MySqlORM.DB.Select<OrderLists>().Where(o => o.PaymentStatus != (int)GlobalEnums.PaymentStatus.Complete)
            .Where(o => o.Status == (int)GlobalEnums.Status.Enable)
            .Where(o => !string.IsNullOrEmpty(o.HouseAccount))
            .IncludeMany(t => t.TransactionList).ToList();
        o.Add("HouseAccountCount", orderByHouseAccount.Count);
        o.Add("HouseAccountUnpaid", orderByHouseAccount.Sum(o => o.Total - o.TransactionList.Sum(t => t.ApproveAmount)));

        return this.ResponseBuilder.WithRouter(this.Router).Success(o);

    }
    #endregion /Summary

    #region Payment
    /// <summary>
    /// 交易详情列表 -> 按类型汇总,Tender -> Before
    /// </summary>
    /// <returns></returns>
    public string GetPayment()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = DB.MySqlORM.DB.Select<OrderLists>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        select.IncludeMany(order => order.TransactionList,
            then => then.Where(t => t.Status == (int)GlobalEnums.Status.Enable));

        var orders = select.ToList();
        var transactions = new List<Transactions>();
        foreach (var o in orders)
        {
            if (o.TransactionList != null && o.TransactionList.Any())
            {
                foreach (var t in o.TransactionList)
                {
                    transactions.Add(t);
                }
            }
        }

        // 汇总数据
        var result = new Dictionary<string, object>();
        // Each tender's display name becomes a key in result, and Dictionary.Add throws if a name
        // equals another key added here, such as CDP or Refund.
        foreach (var tenderType in TenderType.Type)
        {
            var sumApproveAmountByType = transactions.Where(t => t.TenderType == tenderType.Key)
                .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Sale).Sum(t => t.ApproveAmount);
            result.Add(tenderType.Value, sumApproveAmountByType);

            // Only the virtual payment tender gets an extra breakdown, keyed by the name of each
            // SettingVirtualPayments row.
            if (tenderType.Key == (int)GlobalEnums.TenderType.VirtualPayment)
            {
                var vObj = new JObject();
                var vpays = transactions
                    .Where(t => t.TenderType == tenderType.Key)
                    .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Sale)
                    .ToList();
                
                var settings = DB.MySqlORM.DB.Select<SettingVirtualPayments>().ToList();
                settings.ForEach(setting =>
                {
                    // Sale transactions whose TenderName matches no setting still count in the
                    // tender total above but appear in no breakdown entry; JObject.Add throws if
                    // two settings share a name.
                    var sVPayAmount = vpays.Where(p => p.TenderName == setting.Name).Sum(t => t.ApproveAmount);
                    vObj.Add(setting.Name, sVPayAmount);
                });
                result.Add("VirtualPayment", vObj);
            }
        }

        // CDP sums positive values over all loaded transactions, sales and refunds alike.
        result.Add("CDP", transactions.Where(o => o.CDP > 0).Sum(t => t.CDP));
        result.Add("Refund", transactions.Where(t => t.TransType == (int)GlobalEnums.TransactionType.Refund).Sum(t => t.ApproveAmount));

        // 退款详情
        var refundDetail = new Dictionary<string, decimal>();
        foreach (var tender in TenderType.Type)
        {
            var sumRefundDetail = transactions.Where(t => t.TenderType == tender.Key)
                .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Refund)
                .Sum(t => t.ApproveAmount);
            // Tenders with no positive refund total are left out, so RefundDetail lists only
            // tenders that actually refunded.
            if (sumRefundDetail > 0)
                refundDetail.Add(tender.Value.ToString(), sumRefundDetail);
        }

        result.Add("RefundDetail", refundDetail);


        // 礼品卡讯息
        var giftCardSaleDetail = new Dictionary<string, decimal>();
        foreach (var tender in TenderType.Type)
        {
            // Here the filter is on TransactionType 3 together with a Sale TransType; the variable
            // name is reused, but the sums go into the gift card detail.
            var sumRefundDetail = transactions.Where(t => t.TenderType == tender.Key)
                .Where(t => t.TransactionType == 3)
                .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Sale)
                .Sum(t => t.ApproveAmount);
            if (sumRefundDetail > 0)
                giftCardSaleDetail.Add(tender.Value.ToString(), sumRefundDetail);
        }

        result.Add("GiftCardSaleDetail", giftCardSaleDetail);

        var res =this.ResponseBuilder.WithRouter(this.Router).Success(result);
        return res;
    }
    #endregion /Payment

    #region GetByTransactions
    /// <summary>
    /// 交易详情列表 -> Transaction
    /// </summary>
    /// <returns></returns>
    public string GetByTransactions()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        // This report queries Transactions directly, so the dynamic filter fields must exist on
        // Transactions rather than on orders.
        var select = DB.MySqlORM.DB.Select<Transactions>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        select.Where(t => t.Status == (int)GlobalEnums.Status.Enable);
        // Tips are loaded per transaction so the Tips section below can be split by each tip's own
        // tender type.
        select.IncludeMany(t => t.Tips);

        var transactions = select.ToList();

        // 汇总数据
        var result = new Dictionary<string, object>();
        foreach (var tenderType in TenderType.Type)
        {
            var sumApproveAmountByType = transactions.Where(t => t.TenderType == tenderType.Key)
                .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Sale).Sum(t => t.ApproveAmount);
            result.Add(tenderType.Value, sumApproveAmountByType);

            if (tenderType.Key == (int)GlobalEnums.TenderType.VirtualPayment)
            {
                var vObj = new JObject();
                var vpays = transactions
                    .Where(t => t.TenderType == tenderType.Key)
                    .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Sale)
                    .ToList();
                
                var settings = DB.MySqlORM.DB.Select<SettingVirtualPayments>().ToList();
                settings.ForEach(setting =>
                {
                    var sVPayAmount = vpays.Where(p => p.TenderName == setting.Name).Sum(t => t.ApproveAmount);
                    vObj.Add(setting.Name, sVPayAmount);
                });
                result.Add("VirtualPayment", vObj);
            }
        }

        // SDP and CDP both ignore zero and negative values.
        result.Add("SDP", transactions.Where(o => o.SDP > 0).Sum(t => t.SDP));
        result.Add("CDP", transactions.Where(o => o.CDP > 0).Sum(t => t.CDP));
        result.Add("Refund", transactions.Where(t => t.TransType == (int)GlobalEnums.TransactionType.Refund).Sum(t => t.ApproveAmount));

        // 退款详情
        var refundDetail = new Dictionary<string, decimal>();
        foreach (var tender in TenderType.Type)
        {
            var sumRefundDetail = transactions.Where(t => t.TenderType == tender.Key)
                .Where(t => t.TransType == (int)GlobalEnums.TransactionType.Refund)
                .Sum(t => t.ApproveAmount);
            if (sumRefundDetail > 0)
                refundDetail.Add(tender.Value.ToString(), sumRefundDetail);
        }



        result.Add("RefundDetail", refundDetail);


        //礼品卡数据
        var giftCardSales = transactions.Where(t =>
            t.TransactionType == 3 &&
            t.TransType == (int)GlobalEnums.TransactionType.Sale);

        // The value stored under GiftCardSaleCDP is the sum of SDP over the gift card sales.
        result.Add("GiftCardSaleCDP", giftCardSales.Sum(t => t.SDP));

        var giftCardSaldDetail = new Dictionary<string, decimal>();
        foreach (var tender in TenderType.Type)
        {
            // giftCardSales is a deferred query over the in-memory list, evaluated again for each
            // tender; only tenders with a positive sum are added.
            var sumApproveAmount = giftCardSales
                .Where(t => t.TenderType == tender.Key)
                .Sum(t => t.ApproveAmount);

            if (sumApproveAmount > 0)
                giftCardSaldDetail.Add(tender.Value, sumApproveAmount);
        }

        result.Add("GiftCardSaleDetail", giftCardSaldDetail);



        var tips = new Dictionary<string, decimal>();
        foreach (var tender in TenderType.Type)
        {
            // Tips are grouped by the tip's TenderType, not the transaction's: a card sale
            // carrying a cash tip of 3 adds 3 under the cash tender.
            var sumApproveAmount = transactions
                .Where(o => o.Tips != null)
                .Sum(t => t.Tips.Where(tt => tt.TenderType == tender.Key).Sum(tt => tt.Tips));
            // Only exact zero totals are skipped, so a tender whose tips net to a negative amount
            // is still reported.
            if (sumApproveAmount == 0)
            {
                continue;
            }

            tips.Add(tender.Value, sumApproveAmount);
        }
        result.Add("Tips", tips);


        var res =this.ResponseBuilder.WithRouter(this.Router).Success(result);
        return res;
    }
    #endregion /GetByTransactions

    #region GetByOutOrderTransactions
    // {"filter":{"logic":"and","filters":[{"values[0].DayKey":"20220419", "operator":"=","field":"DayKey"}]}, "isExport":"1", "translate":{"lang":"zh-TW"}}
    // {"filter":{"logic":"and","filters":[{"values[0].DayKey":"20220419", "operator":"=","field":"DayKey"}]}, "isExport":"0", "translate":{"lang":"zh-TW"}}
    public string GetByOutOrderTransactions()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        // Orders are limited to enabled ones whose payment is not complete, with only their
        // enabled transactions.
        var selectOrder = DB.MySqlORM.DB.Select<OrderLists>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            selectOrder.WhereDynamicFilter(dynamicFilterInfo);
        }
        selectOrder.Where(o => o.PaymentStatus != (int)GlobalEnums.PaymentStatus.Complete);
        selectOrder.Where(o => o.Status == (int)GlobalEnums.Status.Enable);
        selectOrder.IncludeMany(order => order.TransactionList,
            then => then.Where(t => t.Status == (int)GlobalEnums.Status.Enable));

        var orders = selectOrder.ToList();

        // Transactions use the same filter independently, so they can point to orders that the
        // order query above did not return.
        var select = DB.MySqlORM.DB.Select<Transactions>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }
        select.Where(t => t.Status == (int)GlobalEnums.Status.Enable);

        var transactions = select.ToList();

        var resultOrder = new List<OrderLists>();


        foreach (var o in orders)
        {
            resultOrder.Add(o);
        }

        // One transaction per OrderId is kept, so each missing order is fetched at most once, with
        // one query per order.
        var uniqueTransactions = transactions.GroupBy(t => t.OrderId).Select(g => g.First()).ToList();
        foreach (var transaction in uniqueTransactions)
        {
            if (orders.Any(o => o.Id == transaction.OrderId))
                continue;

            // Orders fetched by key here are not checked for status; only the payment status check
            // below is applied to them.
            var order = DB.MySqlORM.DB.Select<OrderLists>(transaction.OrderId).ToOne();
            if (order != null)
                resultOrder.Add(order);
        }

        // 汇总数据
        var result = resultOrder
            .Where(o => o.PaymentStatus != (int)GlobalEnums.PaymentStatus.Complete)
            .GroupBy(t => t.Id).Select(g => g.First()).ToList();
        foreach (var order in result)
        {
            // TransactionList is replaced by the filtered, enabled transactions, so an order's
            // list shows only payments that matched the dynamic filter, not all its payments.
            order.TransactionList = transactions.Where(t => t.OrderId == order.Id).ToList();
        }

        var res =this.ResponseBuilder.WithRouter(this.Router).Success(result);
        return res;
    }
    #endregion /GetByOutOrderTransactions

    #region GetByOrders
    /// <summary>
    /// 交易详情列表 -> Orders
    /// </summary>
    /// <returns></returns>
    // {"filter":{"logic":"and","filters":[{"values[0].DayKey":"20220419", "operator":"=","field":"DayKey"}]}, "isExport":"1", "translate":{"lang":"zh-TW"}}
    // {"filter":{"logic":"and","filters":[{"values[0].DayKey":"20220419", "operator":"=","field":"DayKey"}]}, "isExport":"0", "translate":{"lang":"zh-TW"}}
    public string GetByOrders()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var selectOrder = DB.MySqlORM.DB.Select<OrderLists>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            selectOrder.WhereDynamicFilter(dynamicFilterInfo);
        }
        // Orders are limited to those with a house account; no status or payment status condition
        // is applied here.
        selectOrder.Where(o => !string.IsNullOrEmpty(o.HouseAccount));
        selectOrder.IncludeMany(order => order.TransactionList,
            then => then.Where(t => t.Status == (int)GlobalEnums.Status.Enable));

        var orders = selectOrder.ToList();


        var select = DB.MySqlORM.DB.Select<Transactions>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        // Directly queried transactions are restricted by TransactionType rather than by status,
        // while those merged in from the orders' lists are the enabled ones.
        select.Where(t => t.TransactionType == (int)GlobalEnums.TransactionType.Sale);

        var transactions = select.ToList();

        var resultOrder = new List<OrderLists>();


        foreach (var o in orders)
        {
            // Each order's included transactions are appended unless a transaction with the same
            // Id is already present, which merges both sources without duplicates.
            transactions.AddRange(o.TransactionList.Where(t => !transactions.Any(x => x.Id == t.Id)).ToList());
            resultOrder.Add(o);
        }

        // Transactions are deduplicated by Id, so an order with several transactions can be looked
        // up more than once below; the GroupBy on result later removes repeated orders.
        var uniqueTransactions = transactions.GroupBy(t => t.Id).Select(g => g.First()).ToList();
        foreach (var transaction in uniqueTransactions)
        {
            if (orders.Any(o => o.Id == transaction.OrderId))
                continue;

            // An order referenced by a transaction but outside the house account set is loaded by
            // its key and included in the result.
            var order = DB.MySqlORM.DB.Select<OrderLists>(transaction.OrderId).ToOne();
            if (order != null)
                resultOrder.Add(order);

        }

        // 汇总数据
        var result = resultOrder.GroupBy(t => t.Id).Select(g => g.First()).ToList();
        foreach (var order in result)
        {
            // Each order's TransactionList becomes every collected transaction with its Id, from
            // either source.
            order.TransactionList = transactions.Where(t => t.OrderId == order.Id).ToList();
        }

        var res =this.ResponseBuilder.WithRouter(this.Router).Success(result);
        return res;
    }
    #endregion /GetByOrders

    #region GetTips
    /// <summary>
    /// 取得 Tips 数据
    /// </summary>
    /// <returns></returns>
    public string GetTips()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        // A missing or unparsable page leaves page at 0, which skips paging and returns every
        // matching tip.
        int.TryParse(collection.Get("page"), out var page);
        // perpage defaults to 10 when absent or unparsable; a parsed value of 0 or less also
        // disables paging.
        var perPage = int.TryParse(collection.Get("perpage"), out var size) ? size : 10;

        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = DB.MySqlORM.DB.Select<TransactionTips>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        // The count is taken before paging, so total is the full number of filtered rows, not the
        // page size.
        var total = select.Count();

        // Query start.
        if (page > 0 && perPage > 0)
            select.Page(page, perPage);

        // Rows are sorted by CreatedAt ascending.
        select.OrderBy(c => c.CreatedAt);
        var tips = select.ToList();

        // Return new list.
        return this.ResponseBuilder.WithRouter(this.Router).WithTotal(total).Success(tips);
    }
    #endregion /GetTips

    #region GetTransactions
    /// <summary>
    /// Sums the enabled transactions of a page of orders per tender type and reports the total
    /// number of filtered orders alongside.
    /// </summary>
    public string GetTransactions()
    {
        DynamicFilterInfo dynamicFilterInfo = null;
        var collection = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
        int.TryParse(collection.Get("page"), out var page);
        var perPage = int.TryParse(collection.Get("perpage"), out var size) ? size : 10;

        var filter = collection.Get("filter");
        if (filter is not null)
            dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = DB.MySqlORM.DB.Select<OrderLists>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }
        // total counts orders that match the filter, not transactions, and is taken before paging.
        var total = select.Count();

        // Query start.
        if (page > 0 && perPage > 0)
            select.Page(page, perPage);

        select.OrderBy(c => c.CreatedAt);
        select.IncludeMany(order => order.TransactionList,
            then => then.Where(t => t.Status == (int)GlobalEnums.Status.Enable));

        var items = select.ToList();
        var data = new List<Transactions>();
        foreach (var i in items)
        {
            if (i.TransactionList.Any())
            {
                data.AddRange(i.TransactionList);
            }
        }

        var result = new JObject();

        foreach (var tenderType in TenderType.Type)
        {
            // The per-tender total includes every transaction type, so refunds are added together
            // with sales here.
            var sd = data.Where(t => t.TenderType == tenderType.Key)
                .Sum(t => t.ApproveAmount);

            // CDP per tender counts only positive values.
            var cdp = data.Where(t => t.TenderType == tenderType.Key)
                .Where(o => o.CDP > 0)
                .Sum(t => t.CDP);

            var o = new JObject();
            o.Add("total", sd);
            o.Add("CDP", cdp);
            // Every tender appears in the result even when both figures are zero; JObject.Add
            // throws if two tenders share a display name.
            result.Add(tenderType.Value, o);
        }

        return this.ResponseBuilder.WithRouter(this.Router).WithTotal(total).Success(result);
    }
    #endregion /GetTransactions
}
