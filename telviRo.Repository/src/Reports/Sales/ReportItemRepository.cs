/*
 * Builds sales report responses from order item rows read through MySqlORM.DB. An optional JSON
 * filter in the request's query-string parameters narrows the item rows and, for item reports, the
 * refund rows too. GetCategoryRanking sums tax-inclusive totals and quantities per menu category.
 * GetItemsSales and GetItemsRanking share GetItemInfos, which groups rows by item and SKU code and
 * attaches refunds. Each method returns the string made by the ResponseBuilder set up in the
 * constructor, so that builder carries the request's recall and station values into every reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Reports.Sales
{
    public class ReportItemRepository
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

        /// <summary>
        /// Copies the request fields the report methods read later; StationId and the recall value
        /// fall back to an empty string when the request has none.
        /// </summary>
        public ReportItemRepository(RequestModel request)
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

        public string GetCategoryRanking()
        {
            //{"filters":[{"field":"CreatedAt","operator":15,"value":"2020-08-01T07:43:30.698,2024-08-12T07:43:30.698"}]}
            DynamicFilterInfo filter = null;
            // Parameters is read as a URL query string, and only its "filter" key is used; a
            // missing key leaves the query unfiltered.
            var nvc = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string filterQry = nvc.Get("filter");

            if (filterQry != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterQry);

            var itemsQuery = MySqlORM.DB.Select<OrderItems>();

            // A filter whose Filters list is empty is skipped, so all order item rows are loaded.
            if (filter != null && filter.Filters.Count > 0)
            {
                itemsQuery.WhereDynamicFilter(filter);
            }

            var items = itemsQuery.ToList();

            // Keyed by category Id, with each value an array of name, total and quantity; Add
            // throws if two categories share an Id.
            Hashtable groups = new Hashtable();  
    
            var categories = MySqlORM.DB.Select<MenuCategories>()
                .ToList();

            foreach (var category in categories)
            {
                // The category total adds tax to each row, so a row with Total 10 and Tax 1.5
                // contributes 11.5; a category with no rows still appears with 0 and 0.
                var total = items.Where(t => t.CategoryId == category.Id).Sum(t => t.Total + t.Tax);
                var quantity = items.Where(t => t.CategoryId == category.Id).Sum(t => t.Quantity);
                //根据信息创建JSON对象
                JArray groupList = new JArray
                    {
                        category.Name,
                        total,
                        quantity
                    };
                //组合数据
                groups.Add(category.Id, groupList);
            }
            


            string response = ResponseBuilder
                .WithRouter(Router)
                .Success(groups, "");
            return response;
        }

        public string GetItemsSales()
        {
            var items = GetItemInfos();
            // The total count is the number of item and SKU rows after grouping, not the number of
            // order item rows.
            return ResponseBuilder
                .WithRouter(Router)
                .WithTotal(items.Count)
                .Success(items, "");
        }

        public string GetItemsRanking()
        {
            // Highest quantity first, with equal quantities ordered by total, so an item with
            // quantity 5 and total 30 comes before one with quantity 5 and total 20.
            var items = GetItemInfos().OrderByDescending(t => t.Quantity).ThenByDescending(t => t.Total).ToList();
            return ResponseBuilder
                .WithRouter(Router)
                .WithTotal(items.Count)
                .Success(items, "");
        }

        private List<OrderItemInfo> GetItemInfos()
        {
            DynamicFilterInfo filter = null;
            var nvc = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            string filterQry = nvc.Get("filter");

            if (filterQry != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterQry);

            var itemsQuery = MySqlORM.DB.Select<OrderItems>();
            // The same filter is applied to refunds, so every field it names is matched against
            // refund rows too.
            var refundsQuery = MySqlORM.DB.Select<OrderItemRefunds>();

            if (filter != null && filter.Filters.Count > 0)
            {
                itemsQuery.WhereDynamicFilter(filter);
                refundsQuery.WhereDynamicFilter(filter);
            }

            var items = itemsQuery.ToList();
            var refunds = refundsQuery.ToList();
            var categories = MySqlORM.DB.Select<MenuCategories>().ToList();
            var refundSkuIds = refunds.Select(r => r.SkuId).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            // Maps each SKU Id named by a refund to its SKU code, since item rows carry the code
            // rather than the Id.
            var skuCodes = MySqlORM.DB.Select<MenuItemSku>().Where(s => refundSkuIds.Contains(s.Id)).ToList().ToDictionary(s => s.Id, s => s.SkuCode);
            // A refund stands on the row of its item and, when it names a SKU, of that SKU's code.
            bool OfRow(OrderItemRefunds r, string itemId, string skuCode) =>
                r.ItemId == itemId && (string.IsNullOrEmpty(r.SkuId) || (skuCodes.TryGetValue(r.SkuId, out var code) && code == skuCode));

            // Each (ItemId, SkuCode) pair becomes one row; name, barcode and category come from
            // the first order item in the group, and Category is null when no loaded category
            // matches.
            return items.GroupBy(t => new { t.ItemId, t.SkuCode })
                .Select(g => new OrderItemInfo
                {
                    ItemId = g.Key.ItemId,
                    Name = g.First().Name,
                    SkuCode = g.Key.SkuCode,
                    Barcode = g.First().Barcode,
                    Category = categories.FirstOrDefault(c => c.Id == g.First().CategoryId),
                    Total = g.Sum(t => t.Total),
                    Tax = g.Sum(t => t.Tax),
                    Quantity = g.Sum(t => t.Quantity),
                    Discount = g.Sum(t => t.Discount),
                    RefundAmount = refunds.Where(r => OfRow(r, g.Key.ItemId, g.Key.SkuCode)).Sum(r => r.Amount),
                    RefundQuantity = refunds.Where(r => OfRow(r, g.Key.ItemId, g.Key.SkuCode)).Sum(r => r.Quantity)
                })
                .ToList();
        }

        /// <summary>
        /// 辅助类，与你的查询返回的数据类型相匹配。
        /// </summary>
        public class OrderItemInfo
        {
            public string ItemId { get; set; }
            public string Name { get; set; }
            public string SkuCode { get; set; }
            public string Barcode { get; set; }
            public MenuCategories Category { get; set; }
            /// <summary>
            /// Sum of the grouped rows' Total, kept apart from Tax here, unlike the category
            /// report.
            /// </summary>
            public decimal Total { get; set; }
            public decimal Tax { get; set; }
            public decimal Quantity { get; set; }
            public decimal Discount { get; set; }

            /// <summary>
            /// Both refund sums are 0 when no refund matches the row.
            /// </summary>
            public decimal RefundAmount { get; set; }
            public decimal RefundQuantity { get; set; }
        }
    }
}
