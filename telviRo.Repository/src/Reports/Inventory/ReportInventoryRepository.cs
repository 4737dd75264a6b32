/*
 * Builds inventory and sales reports. The constructor stores the request's router and parameters
 * and sets up a ResponseBuilder with recall and station. GetStock and GetInventorySummary read an
 * optional JSON filter from the Parameters query string and apply it through FreeSql: the first
 * returns matching order item rows and the second totals SKU stock value. GetStockByWeek and
 * GetStockByMonth take an itemId and run raw SQL that groups that item's order lines by calendar
 * period. Each method returns its result through the same builder with the stored router.
 */
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using Newtonsoft.Json;
using FreeSql;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using FreeSql.Internal.Model;
using System.Security.AccessControl;

namespace telviRo.Repository.Reports.Inventory
{
    public class ReportInventoryRepository
    {
        private ResponseBuilder ResponseBuilder { get; set; }
        public List<string> IgnoreLogin { get; set; } = new List<string>() { };
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public string Recall { get; set; }
        public string StationId { get; set; }
        public bool IsLogin { get; set; }
        /// <summary>
        /// Copies request fields; a missing StationId or Recall becomes an empty string.
        /// </summary>
        public ReportInventoryRepository(RequestModel request)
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

        /// <summary>
        /// Returns every matching order item row with no paging or count, so an absent or empty
        /// filter loads the whole table.
        /// </summary>
        public string GetStock()
        {
            DynamicFilterInfo? filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);
            var sql = MySqlORM.DB.Select<OrderItems>();
            if (filter != null && filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(filter);
            }
            List<OrderItems> stock = sql.ToList();
            return ResponseBuilder.WithRouter(Router).Success(stock);
        }

        public string GetStockByWeek()
        {
            DynamicFilterInfo? filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // A missing itemId becomes an empty string, so the query then matches only rows whose
            // item_id is empty.
            var itemId = query.Get("itemId") ?? string.Empty;
            var filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);
            // Week is a "year-week" string built from MySQL's YEAR and WEEK, such as the year
            // followed by "-5" for week 5. Because Month is also grouped, a week that spans two
            // months produces two rows.
            string sql = @"SELECT 
                YEAR(created_at) AS Year,
                MONTH(created_at) AS Month,
                CONCAT(YEAR(created_at), '-', WEEK(created_at)) AS Week,
                COUNT(*) AS Count,
				SUM(total) AS Amount
            FROM order_items WHERE item_id = @itemId
            GROUP BY Year, Month, Week
			ORDER BY Year DESC , Month DESC , Week DESC";
            // itemId is passed as a bound parameter, not spliced into the SQL text.
            var data = MySqlORM.DB.Ado.Query<dynamic>(sql, new { itemId });
            return ResponseBuilder.WithRouter(Router).Success(data);
        }

        public string GetStockByMonth()
        {
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var itemId = query.Get("itemId") ?? string.Empty;
            // Each row counts one item's order lines and sums their total for a calendar month,
            // newest month first.
            string sql = @"SELECT 
                YEAR(created_at) AS Year,
                MONTH(created_at) AS Month,
                COUNT(*) AS Count,
				SUM(total) AS Amount
            FROM order_items WHERE item_id = @itemId
            GROUP BY Year, Month
			ORDER BY Year DESC , Month DESC";
            var data = MySqlORM.DB.Ado.Query<dynamic>(sql, new { itemId });
            return ResponseBuilder.WithRouter(Router).Success(data);
        }

        public string GetInventorySummary()
        {
            DynamicFilterInfo? filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);
            var sql = MySqlORM.DB.Select<MenuItemSku>();
            if (filter != null && filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(filter);
            }
            List<MenuItemSku> stock = sql.ToList();
            // This is stock value at cost: for SKUs with cost 2 and stock 3 plus cost 5 and stock
            // 1, Total is 2*3 + 5*1 = 11.
            decimal amount = stock.Sum(i => ((decimal)i.SkuCost * i.SkuStock));
            // The same weighting with the selling price gives the retail value of stock on hand.
            decimal price = stock.Sum(i => ((decimal)i.SkuPrice * i.SkuStock));
            int quantity = stock.Sum(i => i.SkuStock);
            // Quantity is an int sum widened to decimal to fit the dictionary; with no matching
            // SKUs all three values are 0.
            Dictionary<string, decimal> summary = new Dictionary<string, decimal>()
            {
                { "Total", amount},
                { "Price", price},
                { "Quantity", quantity}
            };
            return ResponseBuilder.WithRouter(Router).Success(summary);
        }
    }
}
