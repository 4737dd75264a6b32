/*
 * Builds sales summaries grouped by department and then by menu category, and returns them as a
 * response string from ResponseBuilder. Each public method reads an optional JSON "filter" from
 * the query-string Parameters saved by the constructor and deserializes it into a
 * DynamicFilterInfo. It applies that filter to a FreeSql query, then sums Tax, Quantity, discount
 * and Total for each category in memory. GetDepartmentSummary filters order items directly,
 * GetDepartmentSummaryByOrder filters orders and flattens their items, and
 * GetDepartmentDailySummary adds an outer loop over each day of a CreatedAt date range. The
 * constructor sets the Router and the ResponseBuilder that every method uses to format its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;


namespace telviRo.Repository.Reports.Sales
{
    /// <summary>
    /// Holds the request fields copied in the constructor; the report methods read only Parameters
    /// and Router from them.
    /// </summary>
    public class ReportDepartmentRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public bool IsLogin { get; set; }
        public string StationId { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public ReportDepartmentRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            // Body is converted with a null-conditional call, so a request without a body leaves
            // Data null instead of throwing.
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // StationId falls back to an empty string, so SetStation below never receives null.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            // Recall and station are fixed once per instance; each report method then adds the
            // router and its payload before building the response.
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        /// <summary>
        /// Returns department → category → totals, using one filtered load of order items for each
        /// category. Each item must match both the department Id and the category Id to be counted.
        /// Total is scaled by one minus ParameterCache.CdpRate, so an item Total of 100 with a rate
        /// of 0.03 contributes 97.
        /// </summary>
        public string GetDepartmentSummary()
        {
            DynamicFilterInfo filter = null;
            // Parameters is parsed as a URL query string and only its "filter" key is read. When
            // that key is absent, filter stays null and the item query gets no conditions.
            var nvc = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string filterQry = nvc.Get("filter");
            if (filterQry != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterQry);

            // 获取所有部门
            var departments = MySqlORM.DB.Select<StoreDepartments>()
                .ToList();

            // With no departments the loop is skipped and an empty map is sent back as a
            // successful response.
            if (departments == null)
            {
                departments = new List<StoreDepartments>();
            }

            var result = new Dictionary<string, object>();

            foreach (var department in departments)
            {
                // 获取该部门下的所有类别
                var categoriesQuery = MySqlORM.DB.Select<MenuCategories>()
                    .Where(c => c.DepartmentId == department.Id);

                var categories = categoriesQuery.ToList();
                if (categories == null)
                {
                    categories = new List<MenuCategories>();
                }

                var departmentData = new Dictionary<string, object>();

                foreach (var category in categories)
                {
                    // 获取所有订单项
                    var itemsQuery = MySqlORM.DB.Select<OrderItems>();

                    // The filter is applied only when it carries at least one condition. An empty
                    // Filters list means every order item is loaded.
                    if (filter != null && filter.Filters.Count > 0)
                    {
                        // The return value is not kept, so this relies on the FreeSql select
                        // builder being changed in place.
                        itemsQuery.WhereDynamicFilter(filter);
                    }

                    var items = itemsQuery.ToList();
                    // ItemDiscount adds item discount and promotion together, so a discount of 2
                    // plus a promotion of 1 reports 3.
                    var categoryItems = new Dictionary<string, decimal>
                    {
                        { "Tax", items.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Tax) },
                        { "Quantity", items.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Quantity) },
                        { "ItemDiscount", items.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Discount + i.Promotion) },
                        { "Total", items.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Total * ((decimal)1 - ParameterCache.CdpRate)) }
                    };

                    // Keys combine Id and name, so category 5 named "Drinks" becomes "5-Drinks".
                    // The same pattern is used for the department key below.
                    departmentData.Add(category.Id + "-" + category.Name, categoryItems);
                }

                result.Add(department.Id + "-" + department.Name, departmentData);
            }



            // The payload shape is {"deptId-name": {"catId-name": {Tax, Quantity, ItemDiscount,
            // Total}}}.
            string response = ResponseBuilder
                .WithRouter(Router)
                .Success(result, "");
            return response;
        }

        /// <summary>
        /// Same output shape as GetDepartmentSummary, but the filter targets fields of OrderLists
        /// rather than OrderItems. Every item of each matching order is counted. Total subtracts
        /// each item's own CDP value instead of applying the global rate.
        /// </summary>
        public string GetDepartmentSummaryByOrder()
        {
            DynamicFilterInfo filter = null;
            var nvc = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string filterQry = nvc.Get("filter");

            if (filterQry != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterQry);

            // 获取订单列表，并包含订单项
            var ordersQuery = MySqlORM.DB.Select<OrderLists>();
            // IncludeMany makes the query also load each order's Items collection, which the
            // flattening loop below reads.
            ordersQuery.IncludeMany(o => o.Items);


            if (filter != null && filter.Filters.Count > 0)
            {
                ordersQuery.WhereDynamicFilter(filter);
            }

            var orders = ordersQuery.ToList();

            // 将所有订单项合并到一个列表中
            var allItems = new List<OrderItems>();
            // Items are gathered once, before the department loop, so the database is not queried
            // again for each category.
            foreach (var order in orders)
            {
                allItems.AddRange(order.Items);
            }

            // 获取所有部门
            var departments = MySqlORM.DB.Select<StoreDepartments>()
                .ToList();

            if (departments == null)
            {
                departments = new List<StoreDepartments>();
            }

            var result = new Dictionary<string, object>();

            foreach (var department in departments)
            {
                // 获取该部门下的所有类别
                var categoriesQuery = MySqlORM.DB.Select<MenuCategories>()
                    .Where(c => c.DepartmentId == department.Id);

                var categories = categoriesQuery.ToList();
                if (categories == null)
                {
                    categories = new List<MenuCategories>();
                }

                var departmentData = new Dictionary<string, object>();

                foreach (var category in categories)
                {
                    var categoryItems = new Dictionary<string, decimal>
                    {
                        { "Tax", allItems.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Tax) },
                        { "Quantity", allItems.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Quantity) },
                        { "ItemDiscount", allItems.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Discount + i.Promotion) },
                        { "Total", allItems.Where(c => c.DepartmentId == department.Id).Where(c => c.CategoryId == category.Id).Sum(i => i.Total - i.CDP)}
                    };

                    departmentData.Add(category.Id + "-" + category.Name, categoryItems);
                }

                result.Add(department.Id + "-" + department.Name, departmentData);
            }

            string response = ResponseBuilder
                .WithRouter(Router)
                .Success(result, "");
            return response;
        }

        /// <summary>
        /// Returns date → department → category → totals. The list of dates comes only from a
        /// CreatedAt DateRange condition in the filter, so without such a condition the result map
        /// is empty.
        /// </summary>
        public string GetDepartmentDailySummary()
        {
            DynamicFilterInfo filter = null;
            var nvc = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string filterQry = nvc.Get("filter");
            // Stays null unless a CreatedAt date range is found; the date loop treats null as an
            // empty sequence.
            IEnumerable<DateTime> dates = null;
            if (filterQry != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterQry);

            // 获取所有部门
            var departments = MySqlORM.DB.Select<StoreDepartments>()
                .ToList();

            var result = new Dictionary<string, object>();


            // Only the top-level conditions are scanned. If several CreatedAt ranges are present,
            // the last non-empty one sets the dates.
            foreach (var i in filter?.Filters ?? new List<DynamicFilterInfo>())
            {
                if (i.Field == "CreatedAt" && i.Operator == DynamicFilterOperator.DateRange)
                {
                    if (!string.IsNullOrEmpty(i.Value.ToString()))
                    {
                        // The value is expected as "start,end", for example
                        // "2024-08-01,2024-08-03", and each part goes through DateTime.Parse. The
                        // first two parts are passed to HelperFunctions.GetDateRange to produce
                        // the days to report on.
                        var dateIlist = ((string)i.Value).Split(',').Select(DateTime.Parse).ToList();
                        dates = HelperFunctions.GetDateRange(dateIlist[0], dateIlist[1]);
                    }
                }
            }

            // 循环的是时间
            foreach (var currentDate in dates ?? Enumerable.Empty<DateTime>())
            {
                // Collects the department maps for one day; it becomes the value stored under that
                // day's key.
                var orgValue = new Dictionary<string, object>();

                // 循环的是部门中的
                foreach (var department in departments)
                {
                    // 获取该部门下的所有类别
                    var categoriesQuery = MySqlORM.DB.Select<MenuCategories>()
                        .Where(c => c.DepartmentId == department.Id);

                    var categories = categoriesQuery.ToList();

                    var departmentData = new Dictionary<string, object>();

                    // 循环的是类型
                    foreach (var category in categories)
                    {
                        // 获取所有订单项
                        var itemsQuery = MySqlORM.DB.Select<OrderItems>();


                        // The whole filter, including the date range, narrows the query. Each
                        // day's figures are then picked out in memory by CreatedAt.Date.
                        if (filter != null && filter.Filters.Count > 0)
                        {
                            itemsQuery.WhereDynamicFilter(filter);
                        }

                        var items = itemsQuery.ToList();

                        // Items are matched by category Id and by the calendar day of CreatedAt.
                        // Total is the plain sum, with no CDP deduction.
                        var categoryItems = new Dictionary<string, decimal>
                        {
                            { "Tax", items.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Tax) },
                            { "Quantity", items.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Quantity) },
                            { "ItemDiscount", items.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Discount + i.Promotion) },
                            { "Total", items.Where(c => c.CategoryId == category.Id).Where(o => o.CreatedAt.Date == currentDate.Date).Sum(i => i.Total) }
                        };

                        departmentData.Add(category.Id + "-" + category.Name, categoryItems);
                    }

                    orgValue.Add(department.Id + "-" + department.Name, departmentData);
                }
                // The date key uses DateTime.ToString() with no format, so its text follows the
                // current culture.
                result.Add(currentDate.ToString(), orgValue);
            }
            string response = ResponseBuilder
                .WithRouter(Router)
                .Success(result, "");
            return response;
        }
    }
}
