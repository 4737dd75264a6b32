/*
 * Builds shift reports and shift transaction lists from the shared FreeSql MySQL connection and
 * returns them as ResponseBuilder strings. The constructor stores the request fields that both
 * methods read, mainly Parameters, which carries paging and an optional JSON dynamic filter.
 * GetShift pages shift rows, then for each shift runs a further transaction query and fills in
 * sales totals and the station in memory. GetTransactions returns every filtered shift transaction
 * without paging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using FreeSql.Internal.Model;

using Newtonsoft.Json;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Reports.Board;

public class ReportShiftRepository
{
    private ResponseBuilder ResponseBuilder { get; set; }

    public string? Data { get; set; }
    public string? Key { get; set; }
    public string? Token { get; set; }
    public string? UserId { get; set; }
    public string? Router { get; set; }
    public string? Parameters { get; set; }
    public string? Recall { get; set; }
    public string StationId { get; set; }
    public bool IsLogin { get; set; }

    public List<string> IgnoreLogin { get; set; } = new List<string>();

    public ReportShiftRepository(RequestModel request)
    {
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        StationId = request.StationId ?? string.Empty;
        ResponseBuilder = new ResponseBuilder();
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

    public string GetShift()
    {
        DynamicFilterInfo? dynamicFilterInfo = null;
        var queryString = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        var page = int.TryParse(queryString.Get("page"), out var _page) ? _page : 0;
        var perpage = int.TryParse(queryString.Get("perpage"), out var _perpage) ? _perpage : 10;
        var filtersString = queryString.Get("filter");
        if (filtersString != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersString);

        var select = MySqlORM.DB.Select<BoardShiftLists>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {

            select.WhereDynamicFilter(dynamicFilterInfo);
        }
        // Total counts the filtered shifts before paging; page 0, the default, returns all of
        // them.
        select.Count(out var total);
        if (page > 0 && perpage > 0) select = select.Page(page, perpage);
        select.Include(d => d.Operator);
        select.IncludeMany(d => d.LotteryTransaction);
        select.OrderByDescending(c => c.CreatedAt);
        var getShift = select.ToList();
        // All stations are loaded once and matched to shifts in memory below rather than queried
        // per shift.
        var stations = MySqlORM.DB.Select<SettingStations>().ToList();
        var resultShift = new List<BoardShiftLists>();
        foreach (var board in getShift)
        {
            // Only transactions with status 1, transaction type 1 and a non-empty order id count
            // toward a shift's sales; this query runs once for each shift on the page.
            var tranasctionsTotal = MySqlORM.DB.Select<Transactions>()
                .Where(o => o.Status == 1)
                .Where(o => !string.IsNullOrEmpty(o.OrderId))
                .Where(o => o.TransType == 1)
                .Where(o => o.ShiftId == board.Id)
                .ToList(a => new { a.ApproveAmount, a.TenderType, a.TransType, a.TerminalTenderType });
            var sum = tranasctionsTotal.Sum(t => t.ApproveAmount);
            board.TotalSales = sum;

            var saleByType = new Hashtable();
            // Every tender type value gets an entry, zero when no transaction has it, so
            // transactions of 30 and 20 with tender type value 1 give TotalSales 50 and 50 under
            // that value's key. A transaction whose tender type matches no enum value adds to
            // TotalSales but to no key.
            foreach (var transType in Enum.GetValues(typeof(TransactionEnum.TenderType)))
            {
                var tenderTypeSum = tranasctionsTotal.Where(t => t.TenderType == (int)transType).Sum(t => t.ApproveAmount);
                saleByType.Add(transType, tenderTypeSum);
            }
            board.TotalSaleByType = saleByType;

            var salerByTerminalType = new Dictionary<object, decimal>();
            // Terminal tender types are summed the same way, keyed by the boxed enum value.
            foreach (var terminalType in Enum.GetValues(typeof(TransactionEnum.TerminalTenderType)))
            {
                var tterminalTypeSum = tranasctionsTotal.Where(t => t.TerminalTenderType == (int)terminalType).Sum(t => t.ApproveAmount);
                salerByTerminalType.Add(terminalType, tterminalTypeSum);
            }
            board.TotalSaleByTerminalType = salerByTerminalType;
            // Station stays null when no loaded station has this id.
            board.Station = stations.Where(s => s.Id == board.StationId).FirstOrDefault();
            resultShift.Add(board);
        }
        return ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(resultShift);
    }

    public string GetTransactions()
    {
        DynamicFilterInfo? dynamicFilterInfo = null;
        var queryString = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        var filtersString = queryString.Get("filter");
        if (filtersString != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersString);
        // No page or perpage is read here, so no total is sent and every matching row is returned,
        // oldest CreatedAt first, with its User loaded.
        var select = MySqlORM.DB.Select<BoardShiftTansactions>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {

            select.WhereDynamicFilter(dynamicFilterInfo);
        }
        select.Include(t => t.User);
        select.OrderBy(c => c.CreatedAt);
       
        var getAll = select.ToList();
       
        return ResponseBuilder
        .WithRouter(Router)
        .Success(getAll);
    }
}
