/*
 * Returns board timesheet rows from the shared FreeSql MySQL connection as a ResponseBuilder
 * string, optionally filtered and paged. The constructor stores the request fields, and
 * GetTimesheets reads Parameters as a query string holding page, perpage and a JSON dynamic
 * filter.
 */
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

public class ReportTimeSheetRepository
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

    public ReportTimeSheetRepository(RequestModel request)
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
        // Recall and station are set once on the builder so the response carries them; a null
        // station becomes empty.
        ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
    }

  
    public string GetTimesheets()
    {
        DynamicFilterInfo? dynamicFilterInfo = null;
        var queryString = System.Web.HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // page defaults to 0, which leaves paging off and returns every match; perpage 10 only
        // applies once a positive page is given.
        var page = int.TryParse(queryString.Get("page"), out var _page) ? _page : 0;
        var perpage = int.TryParse(queryString.Get("perpage"), out var _perpage) ? _perpage : 10;
        var filtersString = queryString.Get("filter");
        if (filtersString != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filtersString);

        var select = MySqlORM.DB.Select<BoardTimesheets>();
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {

            select.WhereDynamicFilter(dynamicFilterInfo);
        }
        // Total is counted before paging, so it is the whole filtered count rather than the page
        // size.
        select.Count(out var total);
        if (page > 0 && perpage > 0) select = select.Page(page, perpage);

        // Rows come earliest ClockIn first; the sort is part of the query that runs at ToList.
        select.OrderBy(c => c.ClockIn);

       

        var ts = select.ToList();
        return ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(ts);
    }
}
