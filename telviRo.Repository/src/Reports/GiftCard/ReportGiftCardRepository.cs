/*
 * Serves gift card transactions as a filtered, paged list, newest first. The constructor stores
 * the request's router and parameters and sets up a ResponseBuilder with recall and station.
 * GetTransactions parses page, perpage and a JSON filter from the Parameters query string, counts
 * the matches, then pages, orders and fetches them.
 */
using System.Collections.Specialized;
using System.Data;
using System.Linq.Expressions;
using System.Web;
using FreeSql;
using FreeSql.Internal;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Reports.GiftCard
{
    public class ReportGiftCardRepository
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
        public string StationId { get; set; }
        /// <summary>
        /// Null StationId and Recall from the request become empty strings.
        /// </summary>
        public ReportGiftCardRepository(RequestModel request)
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
        public string GetTransactions()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection query = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            int skip = int.TryParse(query.Get("page"), out var s) ? s : 0;
            int take = int.TryParse(query.Get("perpage"), out var t) ? t : 10;
            string? filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);

            var sql = MySqlORM.DB.Select<GiftCardTransactions>();
            if (filter != null && filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(filter);
            }
            // The total is taken before paging, so it counts all matching transactions: 45 matches
            // with perpage 10 report 45 while returning ten rows.
            sql.Count(out var count);
            if (skip > 0 && take > 0) sql.Page(skip, take);
            // FreeSql builds the SQL when ToList runs, so this ordering applies even though it is
            // set after Page, and page 1 holds the most recent CreatedAt values.
            sql.OrderByDescending(c => c.CreatedAt);
            var list = sql.ToList();

            return ResponseBuilder.WithRouter(this.Router)
                    .WithTotal(count)
                    .Success(list);
        }
    }
}
