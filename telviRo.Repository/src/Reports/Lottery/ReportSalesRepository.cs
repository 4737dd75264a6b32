/*
 * Builds lottery sales reports as JSON strings from the transactions table, where TransactionType
 * 1 is totaled as LotteryIn and TransactionType 2 as LotteryOut. The constructor stores the
 * request's route, query parameters and station, and seeds one ResponseBuilder that every report
 * method reuses. Each method parses an optional JSON dynamic filter from the filter key of
 * Parameters, applies it to the transaction query in SQL, and sums Total in memory. The methods
 * differ in grouping: overall, per day, per vendor, or per vendor per day. The daily reports take
 * their days from a CreatedAt Between condition inside that filter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Common.Helper;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using telviRo.Repository.Common;
using FreeSql.Internal.Model;

namespace telviRo.Repository.Reports.Lottery
{
    /// <summary>
    /// 彩票销售报表
    /// </summary>
    public class ReportSalesRepository
    {
        /// <summary>
        /// 响应构造器
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }

        /// <summary>
        /// 接口数据
        /// </summary>
        public string? Data { get; set; }
        /// <summary>
        /// 密钥
        /// </summary>
        public string? Key { get; set; }
        /// <summary>
        /// token
        /// </summary>
        public string? Token { get; set; }

        /// <summary>
        /// UserId
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// app路由
        /// </summary>
        public string Router { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public string? Parameters { get; set; }

        /// <summary>
        ///召回标识
        /// </summary>
        public string? Recall { get; set; }
        /// <summary>
        ///终端号
        /// </summary>
        public string? StationId { get; set; }

        /// <summary>
        /// 是否登陆
        /// </summary>
        public bool IsLogin { get; set; }

        /// <summary>
        /// 忽略登陆的API
        /// </summary>
        public List<string> IgnoreLogin { get; set; } = new List<string>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="request">请求</param>
        /// <exception cref="InvalidOperationException"></exception>
        public ReportSalesRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");

            // Body may be null, in which case Data stays null.
            this.Data = request.Body?.ToString();
            this.Key = request.Key;
            this.Token = request.Token;
            this.Router = request.Router;
            this.Parameters = request.Parameters;
            this.UserId = request.UserId;
            this.StationId = request.StationId ?? string.Empty;

            // The builder is configured once here with recall and station and then shared by every
            // report method of this instance.
            this.ResponseBuilder = new ResponseBuilder();
            ResponseBuilder
                .SetRecall(request.Recall ?? string.Empty)
                .SetStation(this.StationId);
        }

        #region 

        public string GetLotteryDailySummary()
        {
            DynamicFilterInfo? filter = null;
            // Only the filter key of the query string is read; when it is absent, the empty string
            // deserializes to null and no SQL filter is applied.
            NameValueCollection queryParam = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string queryData = queryParam.Get("filter") ?? string.Empty;

            // Stays null unless the filter carries a CreatedAt Between condition; without one, the
            // day loop has nothing to iterate and the result is empty.
            IEnumerable<DateTime>? query1 = null;
            if (queryData != null)
            {
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryData);
            }
            var select = MySqlORM.DB.Select<LotteryTransactions>();
            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            // Scans the top-level filter conditions for a CreatedAt Between entry; if several are
            // present, the last one with a non-empty value sets the days.
            foreach (var info in filter?.Filters ?? new List<DynamicFilterInfo>())
            {
                if (info.Field == "CreatedAt" && info.Operator == DynamicFilterOperator.Between)
                {
                    if (!string.IsNullOrEmpty(info.Value.ToString()))
                    {
                        // The value is read as a comma-separated pair "start,end", with each part
                        // parsed by DateTime.Parse; only the first two parts are used.
                        List<DateTime> dateRanges = ((string)info.Value).Split(',').Select(DateTime.Parse).ToList();
                        // The dates returned by GetDateRange drive the per-day loop below.
                        query1 = HelperFunctions.GetDateRange(dateRanges[0], dateRanges[1]);
                    }
                }
            }
            select.OrderByDescending(c => c.Id);
            var items = select.ToList();


            var result = new Dictionary<string, Dictionary<string, decimal>>();

            foreach (var currentDate in query1 ?? Enumerable.Empty<DateTime>())
            {

                // Only the date part of CreatedAt is compared, so a transaction at any time of
                // that day counts toward it.
                var lotteryInSum = items
                    .Where(o => o.TransactionType == 1)
                    .Where(o => o.CreatedAt.Date == currentDate.Date)
                    .Sum(t => t.Total);

                var lotteryOutSum = items
                    .Where(o => o.TransactionType == 2)
                    .Where(o => o.CreatedAt.Date == currentDate.Date)
                    .Sum(t => t.Total);

                // Days with no lottery movement are left out. Example: In 50 with Out 0 is kept,
                // while In 0 with Out 0 is dropped.
                if(lotteryInSum == decimal.Zero && lotteryOutSum == decimal.Zero)
                    continue;

                var dict = new Dictionary<string, decimal>();
                dict.Add("LotteryIn", lotteryInSum);
                dict.Add("LotteryOut", lotteryOutSum);
                // Keys come from DateTime.ToString(), so their format follows the current culture
                // and includes a time part.
                result.Add(currentDate.ToString(), dict);
            }

            var jsonResponse = ResponseBuilder
                .WithRouter(Router)
                .Success(result);

            return jsonResponse;
        }


        public string GetLotterySummary()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection queryParam = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string queryData = queryParam.Get("filter") ?? string.Empty;

            if (queryData != null)
            {
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryData);
            }
            var select = MySqlORM.DB.Select<LotteryTransactions>();
            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }

            // Count runs a separate count query with the same filter, and its number is passed
            // into the response through WithTotal.
            select.Count(out long total);
            
            select.OrderByDescending(c => c.Id);
            var items = select.ToList();

            // Calculate sums
            var lotteryInSum = items
                .Where(o => o.TransactionType == 1)
                .Sum(t => t.Total);

            var lotteryOutSum = items
                .Where(o => o.TransactionType == 2)
                .Sum(t => t.Total);

            // One pair of sums covers all matching transactions, and both values are 0 when no
            // rows match.
            var dict = new Dictionary<string, decimal>();
            dict.Add("LotteryIn", lotteryInSum);
            dict.Add("LotteryOut", lotteryOutSum);

            var jsonResponse = ResponseBuilder
                .WithRouter(Router)
                .WithTotal(total)
                .Success(dict);
            return jsonResponse;
        }

        public string GetVendorsSummary() 
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection queryParam = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string queryData = queryParam.Get("filter") ?? string.Empty;

            if (queryData != null)
            {
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryData);
            }

            // Vendors are loaded unfiltered; the filter applies only to the transactions.
            var select = MySqlORM.DB.Select<LotteryVendors>();

            var list = select.ToList();

            var result = new Dictionary<string, object>();

            foreach (var category in list)
            {
                // The filtered transactions are queried again on each vendor iteration and then
                // narrowed in memory by VendorId.
                var selectValue = MySqlORM.DB.Select<LotteryTransactions>();
                if (filter != null && filter.Filters.Count > 0)
                {
                    selectValue.WhereDynamicFilter(filter);
                }

                var items = selectValue.ToList();

                var dict = new Dictionary<string, decimal>();

                // Calculate sums
                var lotteryInSum = items
                    .Where(c => c.VendorId == category.Id)
                    .Where(o => o.TransactionType == 1)
                    .Sum(t => t.Total);

                var lotteryOutSum = items
                    .Where(c => c.VendorId == category.Id)
                    .Where(o => o.TransactionType == 2)
                    .Sum(t => t.Total);

                // Check for zero sums
                if (lotteryInSum == decimal.Zero && lotteryOutSum == decimal.Zero)
                {
                    continue;
                }

                // Vendors whose two sums are both zero are skipped above. Keys take the form
                // Id-Name, and a repeated key makes Add throw.
                dict.Add("LotteryIn", lotteryInSum);
                dict.Add("LotteryOut", lotteryOutSum);
                result.Add(category.Id + "-" + category.Name,dict);
            }


            var jsonResponse = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
            return jsonResponse;
        }

        public string GetVendorsDailySummary()
        {
            DynamicFilterInfo? filter = null;
            NameValueCollection queryParam = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string queryData = queryParam.Get("filter") ?? string.Empty;

            IEnumerable<DateTime>? query1 = null;
            if (queryData != null)
            {
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(queryData);
            }
            var selectvendors = MySqlORM.DB.Select<LotteryVendors>();
            var list = selectvendors.ToList();

            // This is the same CreatedAt Between scan as in GetLotteryDailySummary; without such a
            // condition, each vendor maps to an empty day dictionary.
            foreach (var info in filter?.Filters ?? new List<DynamicFilterInfo>())
            {
                if (info.Field == "CreatedAt" && info.Operator == DynamicFilterOperator.Between)
                {
                    if (!string.IsNullOrEmpty(info.Value.ToString()))
                    {
                        List<DateTime> dateRanges = ((string)info.Value).Split(',').Select(DateTime.Parse).ToList();
                        query1 = HelperFunctions.GetDateRange(dateRanges[0], dateRanges[1]);
                    }
                }
            }




            var result = new Dictionary<string, object>();

            foreach (var category in list)
            {
                // Transactions are queried once per vendor with the same filter and then split in
                // memory by VendorId and by day.
                var select = MySqlORM.DB.Select<LotteryTransactions>();
                if (filter != null && filter.Filters.Count > 0)
                {
                    select.WhereDynamicFilter(filter);
                }
                var items = select.ToList();

                var results = new Dictionary<string, Dictionary<string, decimal>>();


                // Days are nested under each vendor, and a day on which the vendor has neither in
                // nor out is skipped.
                foreach (var currentDate in query1 ?? Enumerable.Empty<DateTime>())
                {
                    var dict = new Dictionary<string, decimal>();
                    // Calculate sums
                    var lotteryInSum = items
                        .Where(c => c.VendorId == category.Id)
                        .Where(o => o.TransactionType == 1)
                        .Where(o => o.CreatedAt.Date == currentDate.Date)
                        .Sum(t => t.Total);

                    var lotteryOutSum = items
                        .Where(c => c.VendorId == category.Id)
                        .Where(o => o.TransactionType == 2)
                        .Where(o => o.CreatedAt.Date == currentDate.Date)
                        .Sum(t => t.Total);

                    // Check for zero sums
                    if (lotteryInSum == decimal.Zero && lotteryOutSum == decimal.Zero)
                    {
                        continue;
                    }

                    dict.Add("LotteryIn", lotteryInSum);
                    dict.Add("LotteryOut", lotteryOutSum);
                    results.Add(currentDate.ToString(), dict);
                }
                // Every vendor is added even when all its days were skipped, giving an empty inner
                // dictionary, unlike GetVendorsSummary, which omits such vendors.
                result.Add(category.Id + "-" + category.Name, results);
            }


            var jsonResponse = ResponseBuilder
                .WithRouter(Router)
                .Success(result);
            return jsonResponse;
        }
        #endregion
    }
}
