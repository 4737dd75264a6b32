/*
 * Serves inventory audit lists and their line items for a single request. The constructor copies
 * the request's body, query string, router and user into properties, and each public method reads
 * them, runs a FreeSql query through the shared DB, and returns the string built by
 * ResponseBuilder. Listing methods read page, perpage and a JSON dynamic filter from Parameters.
 * Write methods deserialize Data into an InventoryAuditLists with nested Items. GenerateOrders
 * builds a new audit list from current menu-item SKU stock, and ConfirmOrder writes each audited
 * quantity back to its SKU's stock.
 */
using System.Web;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;

namespace telviRo.Repository.Inventory
{
    public class InventoryAuditRepository
    {
        /// <summary>
        /// Configured once in the constructor with recall and station; each method then adds the
        /// router before calling Success or Error.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }

        public string? Data { get; set; }

        public string? Key { get; set; }

        public string? Token { get; set; }

        public string? UserId { get; set; }

        public string? Router { get; set; }

        public string? Parameters { get; set; }

        public bool IsLogin { get; set; }
        public string? StationId { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        /// <summary>
        /// Copies the request fields so later calls need no request argument; StationId and Recall
        /// fall back to empty strings, so SetStation and SetRecall never receive null.
        /// </summary>
        public InventoryAuditRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? String.Empty))
                throw new InvalidOperationException("Login Failed");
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

        /// <summary>
        /// Looks up one audit list by Id and returns it, or an error response when no row matches.
        /// </summary>
        public string GetOne(string id)
        {
            InventoryAuditLists? revenueCenters = DB.Select<InventoryAuditLists>().Where(item => item.Id == id).ToOne();
            if (revenueCenters != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(revenueCenters);
            }

            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        /// <summary>
        /// Lists audit line items across all lists, with each item's ItemSku joined in, so the
        /// client gets SKU details alongside each line.
        /// </summary>
        public string GetDetail()
        {
            FreeSql.Internal.Model.DynamicFilterInfo? dynamicFilter = null;
            System.Collections.Specialized.NameValueCollection queryParams = HttpUtility.ParseQueryString(Parameters ?? String.Empty);

            // A missing or non-numeric page gives 0, which leaves the query unpaged, and perpage
            // defaults to 10; for example "page=2&perpage=20" returns the second block of 20 rows.
            int page = int.TryParse(queryParams.Get("page"), out var p) ? p : 0;
            int perpage = int.TryParse(queryParams.Get("perpage"), out var n) ? n : 10;
            string? filter = queryParams.Get("filter");
            if (filter != null)
                dynamicFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter);

            var dataQuery = DB.Select<InventoryAuditItems>();
            dataQuery.Include(a => a.ItemSku!);
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                dataQuery.WhereDynamicFilter(dynamicFilter);
            }
            // Count runs before Page, so the total passed to WithTotal is the number of all
            // filtered rows, not only those on the current page.
            dataQuery.Count(out var count);
            if (page > 0 && perpage > 0)
                dataQuery.Page(page, perpage);
            dataQuery.OrderByDescending(c=>c.Id);
            var outlets = dataQuery.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(outlets);
        }
        /// <summary>
        /// Same paging and filtering as GetDetail, but over the audit lists, with each list's
        /// Operator loaded.
        /// </summary>
        public string GetAll()
        {
            FreeSql.Internal.Model.DynamicFilterInfo? dynamicFilter = null;
            System.Collections.Specialized.NameValueCollection queryParams = HttpUtility.ParseQueryString(Parameters ?? String.Empty);

            int page = int.TryParse(queryParams.Get("page"), out var p) ? p : 0;
            int perpage = int.TryParse(queryParams.Get("perpage"), out var n) ? n : 10;
            string? filter = queryParams.Get("filter");
            if (filter != null)
                dynamicFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter);

            var dataQuery = DB.Select<InventoryAuditLists>();
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                dataQuery.WhereDynamicFilter(dynamicFilter);
            }
            dataQuery.Count(out var count);
            if (page > 0 && perpage > 0)
                dataQuery.Page(page, perpage);
            dataQuery.Include(u => u.Operator);
            dataQuery.OrderByDescending(c=>c.Id);
            var outlets = dataQuery.ToList();
            return ResponseBuilder.WithRouter(Router).WithTotal(count).Success(outlets);
        }

        /// <summary>
        /// Saves the list with InsertOrUpdate, then stamps each nested item with the saved list's
        /// Id before saving it, so items sent with a new list are linked to the Id the insert
        /// produced.
        /// </summary>
        public string Create()
        {
            InventoryAuditLists? data = new InventoryAuditLists();
            var order = SerializeData.DeserializeObject<InventoryAuditLists>(Data);
            data = DB.GetRepository<InventoryAuditLists>().InsertOrUpdate(order);
            if (order.Items != null &&  order.Items.Any()){
                foreach(var item in order.Items){
                    item.OrderId = data.Id; 
                    DB.GetRepository<InventoryAuditItems>().InsertOrUpdate(item);
                }
            }
            if (data != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(data);
            }

            return ResponseBuilder.WithRouter(Router).Error("Create Failed");
        }

        /// <summary>
        /// Overwrites the list row from the body, then syncs its items: each sent item is upserted,
        /// and stored items of this list that were not among those saved are deleted. The response
        /// carries only the number of list rows updated.
        /// </summary>
        public string Update()
        {
            var order = SerializeData.DeserializeObject<InventoryAuditLists>(Data);
            var response = DB.Update<InventoryAuditLists>().SetSource(order).ExecuteAffrows();

            // Stored item Ids are read before the loop, so items added in this call never fall
            // into the delete set.
            var items = DB.Select<InventoryAuditItems>().Where(m => m.OrderId == order.Id).ToList(o => o.Id);
            var processed = new List<string?>();
            if (order.Items != null && order.Items.Any()){
                foreach (var lineItem in order.Items)
                {
                   var item = DB.GetRepository<InventoryAuditItems>().InsertOrUpdate(lineItem);
                   processed.Add(item.Id);
                }
            }

            // For example, stored [a, b, c] and saved [a, c, d] delete only b.
            var toDelete = items.Except(processed).ToList();
            if(toDelete.Any()) DB.Delete<InventoryAuditItems>(toDelete).ExecuteAffrows();

            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("Update Failed");
        }

        /// <summary>
        /// Works like Update, but upserts the list itself and returns the saved list. Sending no
        /// Items deletes every stored item of that list, because nothing is added to processed.
        /// </summary>
        public string UpdateOrCreate()
        {
            InventoryAuditLists? data = new InventoryAuditLists();
            var order = SerializeData.DeserializeObject<InventoryAuditLists>(Data);
            data = DB.GetRepository<InventoryAuditLists>().InsertOrUpdate(order);
            
            var items = DB.Select<InventoryAuditItems>().Where(m => m.OrderId == order.Id).ToList(o => o.Id);
            var processed = new List<string?>();
            if (order.Items != null && order.Items.Any()){
                foreach (var lineItem in order.Items)
                {
                   var item = DB.GetRepository<InventoryAuditItems>().InsertOrUpdate(lineItem);
                   processed.Add(item.Id);
                }
            }

            var toDelete = items.Except(processed).ToList();
            if(toDelete.Any()) DB.Delete<InventoryAuditItems>(toDelete).ExecuteAffrows();

            if (data != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(data);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Deletes the list, then every item whose OrderId is the id; success depends only on the
        /// list delete, so an unknown id returns an error even if stray items were removed.
        /// </summary>
        public string Remove(string id)
        {
            int response = 0;
            response = DB.Delete<InventoryAuditLists>()
                .Where(item => item.Id == id).ExecuteAffrows();
                
            DB.Delete<InventoryAuditItems>()
                .Where(item => item.OrderId == id).ExecuteAffrows();
            if (response > 0)
            {
                return ResponseBuilder.WithRouter(Router).Success(id);
            }

            return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
        }

        /// <summary>
        /// Selects menu items using the same paging and filter parameters, turns every SKU of each
        /// into an audit line holding the SKU's current stock, and saves a new audit list with
        /// those lines.
        /// </summary>
        public string GenerateOrders()
        {
            int response = -1;
            string orderId = "";
            System.Collections.Specialized.NameValueCollection queryParams = HttpUtility.ParseQueryString(Parameters ?? String.Empty);

            int page = int.TryParse(queryParams.Get("page"), out var p) ? p : 0;
            int perpage = int.TryParse(queryParams.Get("perpage"), out var n) ? n : 10;
            string? filter = queryParams.Get("filter");
            FreeSql.Internal.Model.DynamicFilterInfo? dynamicFilter = null;
            if (filter != null)
                dynamicFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filter);
            var dataQuery = DB.Select<MenuItems>();
            if (dynamicFilter != null && dynamicFilter.Filters.Count > 0)
            {
                dataQuery.WhereDynamicFilter(dynamicFilter);
            }
            dataQuery.IncludeMany(i=>i.ItemSkus);
            if (page > 0 && perpage > 0)
                dataQuery.Page(page, perpage);
            // Combined with paging, random order means each call audits a random sample of up to
            // perpage menu items.
            dataQuery.OrderByRandom();
            var items = dataQuery.ToList();
            var inventoryAuditItems = new List<InventoryAuditItems>();
            InventoryAuditItems invItem;
            foreach(var  item in items){
                foreach(var sku in item.ItemSkus){
                    invItem = new InventoryAuditItems();
                    invItem.SId = sku.Id;
                    invItem.ItemId = sku.ItemId;
                    // The item name and SKU name are joined with no separator, so "Tea" and
                    // "Large" give "TeaLarge".
                    invItem.ItemName = item.Name + sku.SkuName;
                    invItem.Sku = sku.SkuCode;
                    invItem.Plu = item.UPC;
                    invItem.Quantity = sku.SkuStock;
                    // Negative stock is clamped, so a SKU at -3 is audited starting from 0.
                    if (invItem.Quantity < 0)
                        invItem.Quantity = 0;
                    inventoryAuditItems.Add(invItem);
                }
            }
            // The list and all its lines are written in one transaction; when no selected menu
            // item has SKUs, nothing is saved and orderId stays empty.
            DB.Transaction(() =>
            {
                if (inventoryAuditItems.Any()){
                    var orderData = new InventoryAuditLists();
                    // Local time down to the second with no separators, so two lists generated
                    // within the same second share a ReferenceId.
                    orderData.ReferenceId = DateTime.Now.ToString("yyyyMMddHHmmss");
                    orderData.OperatorId = UserId;
                    var data = DB.GetRepository<InventoryAuditLists>().InsertOrUpdate(orderData);
                    foreach(var lineItem in inventoryAuditItems){
                        lineItem.OrderId = data.Id; 
                        DB.GetRepository<InventoryAuditItems>().InsertOrUpdate(lineItem);
                    }
                    orderId = data.Id;
                }
            });
            // A saved list returns its new Id; otherwise the reply says no order was generated.
            if (!String.IsNullOrEmpty(orderId))
            {
                return ResponseBuilder.WithRouter(Router).Success(orderId);
            }
            if (response == -1)
            {
                return ResponseBuilder.WithRouter(Router).Success("No Order Generated");
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }

        /// <summary>
        /// Reloads the stored list and its items by the Id in the body, then in one transaction
        /// stamps ConfirmDate and sets each linked SKU's SkuStock to the audited Quantity. The
        /// stock becomes the counted value, not an adjustment, and items sent in the body are
        /// ignored.
        /// </summary>
        public string ConfirmOrder()
        {
            var order = SerializeData.DeserializeObject<InventoryAuditLists>(Data);
            int response = 0;
            var pOrder = DB.Select<InventoryAuditLists>().Where(p=>p.Id==order.Id).IncludeMany(p=>p.Items).ToOne();
            DB.Transaction(() =>
            {
                DB.Update<InventoryAuditLists>(order.Id).Set(m => m.ConfirmDate == DateTime.Now).ExecuteAffrows();
                foreach(var item in pOrder.Items)
                {
                    // Lines without an SId have no SKU to update and are skipped.
                    if (!String.IsNullOrEmpty(item.SId))
                        DB.Update<MenuItemSku>(item.SId).Set(m=>m.SkuStock == item.Quantity).ExecuteAffrows();
                }
                // Set only after every update inside the transaction has run.
                response = 1;
            });
            if (response ==1)
            {
                return ResponseBuilder.WithRouter(Router).Success(response);
            }

            return ResponseBuilder.WithRouter(Router).Error("UpdateOrCreate Failed");
        }
    }
}
