/*
 * Builds per-category sales reports from menu categories and order items, each returning the
 * response string produced by a shared ResponseBuilder. The constructor copies request fields into
 * properties and sets up the builder with recall and station. Each report method then reads an
 * optional JSON "filter" from the query-string Parameters, loads rows through MySqlORM.DB, and
 * sums tax, quantity, discount plus promotion and a total for each category. The three methods
 * differ in where the filter applies: to order items directly, to orders whose items are then
 * loaded, or to orders whose item results are further split by day over a requested date range.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

using FreeSql.Internal.Model;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

using telviRo.Common;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.Repository.GlobalCache;
using telviRo.Common.DB;

namespace telviRo.Repository.Reports.Sales
{
    public class ReportCategoryRepository
    {
        /// <summary>
        /// Set up once in the constructor with recall and station; each report method adds the
        /// router and the result data.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        public string StationId { get; set; }


        /// <summary>
        /// StationId and Recall fall back to empty strings, so the builder never receives null for
        /// them; Data holds the body's string form, or null when there is no body.
        /// </summary>
        public ReportCategoryRepository(RequestModel request)
        {
            if (!this.IsLogin && this.IgnoreLogin.Contains(request.Method ?? string.Empty))
                throw new InvalidOperationException("Login Failed");
            this.Data = request.Body?.ToString();
            this.Key = request.Key;
            this.Token = request.Token;
            this.Router = request.Router;
            this.Parameters = request.Parameters;
            this.UserId = request.UserId;
            this.StationId = request.StationId ?? string.Empty;
            this.ResponseBuilder = new ResponseBuilder();
            this.ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(this.StationId);
        }

        public string GetCategorySummary()
        {
            DynamicFilterInfo dynamicFilter = null;
            // Parameters is parsed as a URL query string; a null value parses as empty, so Get
            // returns null and no filter is used.
            NameValueCollection nvc = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            string filter = nvc.Get("filter");
            // The value is JSON for a FreeSql DynamicFilterInfo; below it is applied only when it
            // holds at least one condition.
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var select = MySqlORM.DB.Select<MenuCategories>();

            var data = select.ToList();
            var responseData = new Dictionary<string, object>();

            // Each category runs its own filtered OrderItems query and loads every matching row,
            // then keeps only rows whose CategoryId equals the category's Id.
            foreach (var category in data)
            {
                var order = MySqlORM.DB.Select<OrderItems>();
                if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
                {
                    order = order.WhereDynamicFilter(dynamicFilter);
                }
                var results = order.ToList();
                var summaryData = new Dictionary<string, decimal>();
                summaryData.Add("Tax", results.Where(c => c.CategoryId == category.Id).Sum(i => i.Tax));
                summaryData.Add("Quantity", results.Where(c => c.CategoryId == category.Id).Sum(i => i.Quantity));
                summaryData.Add("ItemDiscount", results.Where(c => c.CategoryId == category.Id).Sum(i => i.Discount + i.Promotion));
                // Total passes each item's Total, and that Total multiplied by the cached CdpRate,
                // to OrderService.CaculateByCdpType with false, and sums what it returns.
                summaryData.Add("Total", results.Where(c => c.CategoryId == category.Id).Sum(i => OrderService.CaculateByCdpType(i.Total, i.Total * ParameterCache.CdpRate, false)));

                // Keys join Id and Name, e.g. Id 4 and Name Drinks give "4-Drinks"; Dictionary.Add
                // throws if two categories produce the same key.
                responseData.Add(category.Id + "-" + category.Name, summaryData);
            }

            var response = this.ResponseBuilder.WithRouter(this.Router).Success(responseData);
            return response;
        }

        public string GetCategorySummaryByOrder()
        {
            DynamicFilterInfo dynamicFilter = null;
            NameValueCollection nvc = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            string filter = nvc.Get("filter");
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            // Here the filter is applied to order headers, so its conditions must name OrderLists
            // fields.
            var order = MySqlORM.DB.Select<OrderLists>();
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                order = order.WhereDynamicFilter(dynamicFilter);
            }
            
            var summary = order.ToList();
            var shows = new List<OrderItems>();

            // Items are loaded with one query per matching order and gathered into one list, which
            // every category then filters in memory.
            foreach (var o in summary)
            {
                var results = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == o.Id).ToList();
                shows.AddRange(results);
            }

            var responseData = new Dictionary<string, object>();
            var categories = MySqlORM.DB.Select<MenuCategories>().ToList();
            if (categories == null) { categories = new List<MenuCategories>(); }
            foreach(var category in categories)
            {
                var summaryData = new Dictionary<string, decimal>();
                summaryData.Add("Tax", shows.Where(c => c.CategoryId == category.Id).Sum(i => i.Tax));
                summaryData.Add("Quantity", shows.Where(c => c.CategoryId == category.Id).Sum(i => i.Quantity));
                summaryData.Add("ItemDiscount", shows.Where(c => c.CategoryId == category.Id).Sum(i => i.Discount + i.Promotion));
                // Unlike GetCategorySummary, Total subtracts each item's stored CDP, e.g. Total
                // 100 and CDP 3 add 97; ItemDiscount adds Discount and Promotion, so 5 and 2 give
                // 7.
                summaryData.Add("Total", shows.Where(c => c.CategoryId == category.Id).Sum(i => i.Total - i.CDP));

                responseData.Add(category.Id + "-" + category.Name, summaryData);
            }

            var response = this.ResponseBuilder.WithRouter(this.Router).Success(responseData);
            return response;
        }

        public string GetCategoryDailySummary()
        {
            DynamicFilterInfo dynamicFilter = null;
            NameValueCollection nvc = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);
            string filter = nvc.Get("filter");
            IEnumerable<DateTime> dates = null;
            if (filter != null)
                dynamicFilter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

            var select = MySqlORM.DB.Select<MenuCategories>();

            var data = select.ToList();

            // Looks for a CreatedAt DateRange condition whose value is a comma-separated pair of
            // dates; the first two parsed dates go to HelperFunctions.GetDateRange, and a later
            // matching condition replaces the range from an earlier one.
            foreach(var item in dynamicFilter?.Filters ?? new List<DynamicFilterInfo>())
            {
                if(item.Field == "CreatedAt" && item.Operator == DynamicFilterOperator.DateRange)
                {
                    if (!string.IsNullOrEmpty(item.Value.ToString()))
                    {
                        var dateArray = ((string)item.Value).Split(',').Select(DateTime.Parse).ToList();
                        dates = HelperFunctions.GetDateRange(dateArray[0], dateArray[1]);
                        
                    }
                }
            }

            // Without such a condition the date list is empty, so every category still appears in
            // the response but maps to an empty dictionary.
            if(dates == null)
            {
                dates = new List<DateTime>();
            }


            var responseData = new Dictionary<string, object>();
            foreach (var category in data)
            {
                // The filtered orders and their items are reloaded for every category, in the same
                // way as GetCategorySummaryByOrder, before the per-day split.
                var order = MySqlORM.DB.Select<OrderLists>();
                if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
                {
                    order = order.WhereDynamicFilter(dynamicFilter);
                }
                var summary = order.ToList();
                var shows = new List<OrderItems>();

                foreach (var o in summary)
                {
                    var results = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == o.Id).ToList();
                    shows.AddRange(results);
                }

                var summaryData = new Dictionary<string, Dictionary<string, decimal>>();
                foreach (var currentDate in dates)
                {
                    var cateData = new Dictionary<string, decimal>();
                    // An item matches a day when the date part of its CreatedAt equals the date
                    // part of the range entry, so time of day is ignored.
                    cateData.Add("Tax", shows.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Tax));
                    cateData.Add("Quantity", shows.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Quantity));
                    cateData.Add("ItemDiscount", shows.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Discount + i.Promotion));
                    cateData.Add("Total", shows.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Total - i.CDP));
                    // Day keys come from DateTime.ToString(), so their format follows the current
                    // culture and includes a time part.
                    summaryData.Add(currentDate.ToString(), cateData);
                }
                responseData.Add(category.Id + "-" + category.Name, summaryData);
            }

            var response = this.ResponseBuilder.WithRouter(this.Router).Success(responseData);
            return response;
        }
    }
}
