/*
 * Reports sales and items grouped by supplier. Both methods load all suppliers and all
 * supplier-to-item links, then match order items or menu items against each supplier's linked item
 * IDs. The response is keyed by the supplier's Id and Name joined with a hyphen.
 * GetSupplierSummary applies the optional JSON filter from Parameters to order items and gives
 * each supplier its tax, quantity, total and share of overall sales, while GetSupplierItems lists
 * each supplier's linked menu items. The constructor stores router and parameters and sets up the
 * ResponseBuilder that both methods return through.
 */
using System.Data;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;
using FreeSql;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Reports.Inventory
{
    public class ReportSupplierRepository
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
        /// Copies request fields; null StationId and Recall become empty strings.
        /// </summary>
        public ReportSupplierRepository(RequestModel request)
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

        public string GetSupplierSummary()
        {
            DynamicFilterInfo? filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);
            // Suppliers and links are read unfiltered; only the order items below are narrowed by
            // the filter.
            List<InventorySuppliers> suppliers = MySqlORM.DB.Select<InventorySuppliers>().ToList();
            List<MenuItemSupplier> itemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().ToList();


            ISelect<OrderItems> sql = MySqlORM.DB.Select<OrderItems>();
            if (filter != null && filter.Filters.Count > 0)
            {
                sql.WhereDynamicFilter(filter);
            }
            List<OrderItems> items = sql.ToList();

            // The grand total is the sum over all filtered order items, including those linked to
            // no supplier.
            decimal total = items.Sum(i => i.Total);

            Dictionary<string, object> response = new Dictionary<string, object>();
            // When total is zero or below, no supplier entries are built, which also keeps the
            // percentage from dividing by zero; the response is then an empty dictionary.
            if (total > 0)
            {
                foreach (InventorySuppliers supplier in suppliers)
                {
                    List<string> itemIds = itemSuppliers
                        .Where(s => s.SupplierId == supplier.Id)
                        .Select(item => item.ItemId)
                        .ToList();
                    // Order items with a null ItemId are compared as an empty string, so they
                    // match a supplier only if it links an empty item ID.
                    decimal amount = items.Where(c => itemIds.Contains(c.ItemId ?? "")).Sum(i => i.Total);
                    Dictionary<string, decimal> summary = new Dictionary<string, decimal>()
                    {
                        {"Tax", items.Where(c => itemIds.Contains(c.ItemId ?? "")).Sum(i => i.Tax)},
                        {"Quantity", items.Where(c => itemIds.Contains(c.ItemId ?? "")).Sum(i => i.Quantity)},
                        {"Total", amount},
                        {"Percentage",  Math.Round(amount / total * 100, 2, MidpointRounding.AwayFromZero)},
                    };
                    // Dictionary.Add throws if two suppliers produce the same "Id-Name" key.
                    response.Add(supplier.Id + "-" + supplier.Name, summary);
                }
            }

            return ResponseBuilder.WithRouter(Router).Success(response);
        }
        public string GetSupplierItems()
        {
            DynamicFilterInfo? filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            var filterStr = query.Get("filter");
            if (filterStr != null)
                filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);
            List<InventorySuppliers> suppliers = MySqlORM.DB.Select<InventorySuppliers>().ToList();
            List<MenuItemSupplier> itemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().ToList();
            Dictionary<string, object> response = new Dictionary<string, object>();
            foreach (InventorySuppliers supplier in suppliers)
            {
                var sql = MySqlORM.DB.Select<OrderItems>();
                if (filter != null && filter.Filters.Count > 0)
                {
                    sql.WhereDynamicFilter(filter);
                }
                List<OrderItems> items = sql.ToList();
                // Links are filtered from the list loaded once above rather than queried per
                // supplier.
                List<string> itemIds = itemSuppliers
                    .Where(s => s.SupplierId == supplier.Id)
                    .Select(item => item.ItemId)
                    .ToList();
                // Menu items are queried once per supplier, selecting those whose Id is among that
                // supplier's linked item IDs.
                List<MenuItems> menuItems = MySqlORM.DB.Select<MenuItems>().Where(i => itemIds.Contains(i.Id)).ToList();
                response.Add(supplier.Id + "-" + supplier.Name, menuItems);
            }

            return ResponseBuilder.WithRouter(Router).Success(response);
        }
    }
}
