/*
 * Serves a filtered list of cash drawer log rows, paged on request. The constructor copies routing
 * and query details from the incoming request and sets up a ResponseBuilder with its recall and
 * station values. GetCashDrawerTransactions reads page, perpage and filter from the Parameters
 * query string, counts the matching rows and fetches one page or all of them. It then returns the
 * rows and the total through that builder.
 */
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using Newtonsoft.Json;
using FreeSql;
using System.Linq.Expressions;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using FreeSql.Internal;
using FreeSql.Internal.Model;

namespace telviRo.Repository.Reports.Devices
{
    public class ReportCashDrawerRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>() { };
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public bool IsLogin { get; set; }
        public string Recall { get; set; }
        public string StationId { get; set; }
        /// <summary>
        /// Copies request fields once; a null StationId or Recall becomes an empty string before it
        /// reaches the builder.
        /// </summary>
        public ReportCashDrawerRepository(RequestModel request)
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
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(StationId);
        }
        public string GetCashDrawerTransactions()
        {
            DynamicFilterInfo? filter = null;
            // A null Parameters is parsed as an empty query, so every value below falls back to
            // its default.
            NameValueCollection query = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            // Non-numeric or absent values fall back to 0 for page and 10 for perpage.
            int skip = int.TryParse(query.Get("page"), out var s) ? s : 0;
            int take = int.TryParse(query.Get("perpage"), out var t) ? t : 10;
            string? filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);


            var sql = MySqlORM.DB.Select<DeviceCashDrawerLogs>();
            if (filter != null && filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(filter);
            }
            // The count runs as its own query with the filter applied but before paging, so the
            // total covers every matching row, not just the returned page.
            sql.Count(out var count);
            // FreeSql's Page takes a page number and a page size; with the default page 0 no
            // paging is applied and all matching rows come back.
            if (skip > 0 && take > 0) sql.Page(skip, take);
            List<DeviceCashDrawerLogs> list = sql.ToList();

            return ResponseBuilder.WithRouter(this.Router)
                    .WithTotal(count)
                    .Success(list);
        }
    }
}
