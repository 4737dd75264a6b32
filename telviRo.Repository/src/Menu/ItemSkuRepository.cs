/*
 * Serves menu SKU requests. Each instance is built from one RequestModel and copies its body,
 * query string, router and station. Every public method reads or updates SKU rows and their parent
 * menu items through the shared DB object, then returns a response string from the same
 * ResponseBuilder. Reads find a SKU by id, barcode, SKU code, PLU or name and attach the parent
 * item's units, taxes, categories, suppliers and other related rows. SearchItem chains several of
 * these lookups and stops at the first one that finds anything. Writes delete a SKU (and the
 * parent item once it has no SKUs left), set EBT and stock-out flags, and scale every price by
 * ParameterCache.CdpRate.
 */
using System.Data;
using System.Web;
using Newtonsoft.Json;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.GlobalCache;
using static telviRo.Common.DB.MySqlORM;

namespace telviRo.Repository.Menu
{
    /// <summary>
    /// Methods read Data, Parameters and Router from the instance instead of taking them as
    /// arguments, so their results depend on the request given to the constructor.
    /// </summary>
    public class ItemSkuRepository
    {
        /// <summary>
        /// Created once in the constructor with recall and station already set; each method adds
        /// the router and then a success or error payload.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        /// <summary>
        /// Raw request body as text, or null when the request has no body; Delete and BulkUpate
        /// deserialize it.
        /// </summary>
        public string? Data { get; set; }
        public string? Key { get; set; }
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? Router { get; set; }
        /// <summary>
        /// Raw query string that GetAll and BulkUpate parse with ParseQueryString. SearchItem takes
        /// its own argument of the same name, which hides this property inside that method.
        /// </summary>
        public string? Parameters { get; set; }
        /// <summary>
        /// Starts empty; within this class it is only read by the constructor's check.
        /// </summary>
        public List<string> IgnoreLogin { get; set; } = new List<string>();
        public bool IsLogin { get; set; }
        /// <summary>
        /// Never null after construction, because a missing station becomes an empty string before
        /// it is passed to SetStation.
        /// </summary>
        public string StationId { get; set; }
        public ItemSkuRepository(RequestModel request)
        {
            // Throws InvalidOperationException, before any request value is copied, when IsLogin
            // is false and the request method is listed in IgnoreLogin; a null method is checked
            // as an empty string.
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            // A missing recall is passed as an empty string. Both setters are chained on the same
            // builder, so every response carries them.
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        /// <summary>
        /// Returns the bare SKU row by primary key with no related rows. An unknown id gives an
        /// error response instead of a null success payload.
        /// </summary>
        public string GetOne(string id)
        {
            var item = DB.Select<MenuItemSku>().Where(item => item.Id == id).ToOne();
            if (item != null)
            {
                return ResponseBuilder.WithRouter(Router).Success(item);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        public string Delete()
        {
            // The body must be a SKU JSON object with a non-empty Id. ItemId is taken from this
            // body, not from the stored row, when the parent item is checked and cleaned up below.
            var itemModel = SerializeData.DeserializeObject<MenuItemSku>(Data);
            if (itemModel != null && !string.IsNullOrEmpty(itemModel.Id))
            {
                int response = 0;
                // The SKU delete and the parent cleanup commit or roll back together, and the
                // count of remaining SKUs sees the delete made earlier in the same transaction.
                DB.Transaction(() =>
                {
                    // Stays 0 when no row has this id, and that 0 is still returned as a success.
                    response = DB.Delete<MenuItemSku>(itemModel.Id).ExecuteAffrows();

                    var skus = DB.Select<MenuItemSku>().Where(item => item.ItemId == itemModel.ItemId).ToList();
                    // Runs only when the deleted SKU was the item's last. For example, if an item
                    // has SKUs A and B, deleting A leaves B and the item is kept; deleting B
                    // afterwards removes the item together with its supplier, printer, tax and
                    // language rows.
                    if (!skus.Any())
                    {
                        DB.Delete<MenuItems>().Where(m => m.Id == itemModel.ItemId).ExecuteAffrows();
                        DB.Delete<MenuItemSupplier>().Where(m => m.ItemId == itemModel.ItemId).ExecuteAffrows();
                        DB.Delete<MenuItemToPrinters>().Where(m => m.ItemId == itemModel.ItemId).ExecuteAffrows();
                        DB.Delete<MenuItemToTax>().Where(m => m.ItemId == itemModel.ItemId).ExecuteAffrows();
                        // Only language rows keyed "menu_item" are removed, so rows with other
                        // keys that share the ItemId remain.
                        DB.Delete<MenuLanguage>().Where(m => m.Key == "menu_item").Where(m => m.ItemId == itemModel.ItemId).ExecuteAffrows();
                    }
                });
                return ResponseBuilder.WithRouter(Router).Success(response);
            }
            else return ResponseBuilder.WithRouter(Router).Error("Delete Item Failed");
        }

        public string GetAll()
        {
            FreeSql.Internal.Model.DynamicFilterInfo? filter = null;
            var query = HttpUtility.ParseQueryString(Parameters ?? "");
            // A missing or non-numeric page parses to 0, which turns paging off below. perpage
            // falls back to 10 only when it is absent; a non-numeric value also becomes 0.
            int.TryParse(query.Get("page") ?? "0", out var page);
            int.TryParse(query.Get("perpage") ?? "10", out var perpage);
            var filterStrings = query.Get("filter");
            var sortDirection = query.Get("sortDirection");
            var sortField = query.Get("sortField");
            var lowInventory = query.Get("lowInventory");
            var categoryId = query.Get("category");
            // The filter must be JSON in FreeSql's DynamicFilterInfo shape; JsonConvert throws on
            // malformed JSON.
            if (filterStrings != null) filter = JsonConvert.DeserializeObject<FreeSql.Internal.Model.DynamicFilterInfo>(filterStrings);
            var select = DB.Select<MenuItemSku>();
            if (!string.IsNullOrEmpty(lowInventory) && lowInventory == "true")
            {
                // Compares two columns of the same row. Stock 3 with minimum 5 is included; stock
                // 5 with minimum 5 is not. Only the exact string "true" turns this filter on.
                select.Where(a => a.SkuStock < a.MinQuantity);
            }
            // Loads the parent item on each row; the category predicate below navigates through
            // this relation.
            select.Include(i => i.MenuItem);
            if (filter != null && filter.Filters.Count > 0)
            {
                select.WhereDynamicFilter(filter);
            }
            // WhereIf adds the predicate only when a category id is given. A SKU matches when its
            // parent item has any category link with that id.
            select.WhereIf(!string.IsNullOrEmpty(categoryId), item => item.MenuItem.Categories.Any(c => c.CategoryId == categoryId));

            // Counted before Page, so total is the full filtered count. For example, 35 matches
            // with page=2 and perpage=10 give total 35 and a list of rows 11–20.
            select.Count(out var total);
            if (page > 0 && perpage > 0) select = select.Page(page, perpage);
            // Any caller sort is applied first, and the descending Id order is appended after it.
            // It therefore breaks ties, or gives the only order when MySqlORM.Sort adds none.
            select = MySqlORM.Sort(select, sortDirection ?? "", sortField ?? "");
            select.OrderByDescending(c => c.Id);
            var list = select.ToList();
            // Runs one extra query per returned SKU to load the parent item into MenuItems, with
            // its deposit, brand, units, suppliers and category details. A page of 10 rows costs
            // 10 more queries; an unpaged request does this for every matched row.
            foreach (var sku in list)
            {
                sku.MenuItems = DB.Select<MenuItems>()
                    .Where(item => item.Id == sku.ItemId)
                    .Include(b => b.BottleDepositList)
                    .Include(b => b.Brand)
                    .IncludeMany(u => u.Units)
                    .IncludeMany(item => item.MenuItemSuppliers, then => then.Include(sp => sp.ItemSupplier))
                    .IncludeMany(item => item.Categories, then => then.Include(c => c.ItemCategory).Include(c => c.Departments))
                    .ToOne();
            }
            // WithTotal sends the unpaged count alongside the page, so a client can work out the
            // page count.
            var data = ResponseBuilder.WithRouter(Router).WithTotal(total).Success(list);
            return data;
        }

        /// <summary>
        /// Only the first matching SKU's ItemId selects the item. When no SKU has this barcode, the
        /// response is a success with a null payload.
        /// </summary>
        public string GetByBarcode(string barcode)
        {
            MenuItems? menuItem = null;
            var skus = DB.Select<MenuItemSku>().Where(item => item.Barcode == barcode).ToList();
            if (skus != null && skus.Any())
            {
                var select = DB.Select<MenuItems>();
                select.IncludeMany(u => u.Units);
                select.Where(item => item.Id == skus[0].ItemId);
                select.Include(i => i.Brand);
                select.Include(i => i.BottleDepositList);
                select.IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort));
                select.IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax));
                menuItem = select.ToOne();
                if (menuItem != null)
                {
                    var categories = DB.Select<MenuCategoriesToItems>().Where(category => category.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToList();
                    var printers = DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == menuItem.Id).Include(c => c.ItemPrinter).ToList();
                    var languages = DB.Select<MenuLanguage>().Where(language => language.ItemId == menuItem.Id).Where(language => language.Key == "menu_item").ToList();
                    menuItem.Categories = categories;
                    menuItem.Printers = printers;
                    menuItem.Languages = languages;
                    menuItem.MenuItemSuppliers = DB.Select<MenuItemSupplier>().Where(s => s.ItemId == menuItem.Id).Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
                    // Replaces the ItemSkus loaded by IncludeMany above, so the response lists
                    // only the SKUs with this barcode, not every SKU of the item.
                    menuItem.ItemSkus = skus;
                }
            }
            // CategoryId and DepartmentId come from the first category link in the order it was
            // returned. Both are empty strings when the item has no category.
            if (menuItem != null)
            {
                var first = menuItem.Categories.FirstOrDefault();
                string categoryId = first == null ? "" : first.ItemCategory.Id;
                string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                menuItem.CategoryId = categoryId;
                menuItem.DepartmentId = departmentId;
            }
            return ResponseBuilder.WithRouter(Router).Success(menuItem);
        }

        /// <summary>
        /// Follows the same steps as GetByBarcode but is keyed by SKU id, so ItemSkus ends up
        /// holding just that one SKU.
        /// </summary>
        public string GetBySkuId(string skuId)
        {
            MenuItems? menuItem = null;
            var skus = DB.Select<MenuItemSku>().Where(item => item.Id == skuId).ToList();
            if (skus != null && skus.Any())
            {
                var select = DB.Select<MenuItems>();
                select.IncludeMany(u => u.Units);
                select.Where(item => item.Id == skus[0].ItemId);
                select.Include(i => i.Brand);
                select.Include(i => i.BottleDepositList);
                select.IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort));
                select.IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax));
                menuItem = select.ToOne();
                if (menuItem != null)
                {
                    var categories = DB.Select<MenuCategoriesToItems>().Where(category => category.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToList();
                    var printers = DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == menuItem.Id).Include(c => c.ItemPrinter).ToList();
                    var languages = DB.Select<MenuLanguage>().Where(language => language.ItemId == menuItem.Id).Where(language => language.Key == "menu_item").ToList();
                    menuItem.Categories = categories;
                    menuItem.Printers = printers;
                    menuItem.Languages = languages;
                    menuItem.MenuItemSuppliers = DB.Select<MenuItemSupplier>().Where(s => s.ItemId == menuItem.Id).Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
                    menuItem.ItemSkus = skus;
                }
            }
            if (menuItem != null)
            {
                var first = menuItem.Categories.FirstOrDefault();
                string categoryId = first == null ? "" : first.ItemCategory.Id;
                string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                menuItem.CategoryId = categoryId;
                menuItem.DepartmentId = departmentId;
            }
            return ResponseBuilder.WithRouter(Router).Success(menuItem);
        }

        /// <summary>
        /// Loads less than GetBySkuId: no brand, printers, languages or suppliers. The bottle
        /// deposit is fetched by a separate query on BottleDepositId, and ItemSkus holds only the
        /// SKUs with this code.
        /// </summary>
        public string GetBySKUcode(string code)
        {
            MenuItems? menuItem = null;
            var sku = DB.Select<MenuItemSku>().Where(item => item.SkuCode == code).ToList();
            if (sku != null && sku.Any())
            {
                menuItem = DB.Select<MenuItems>().Where(item => item.Id == sku[0].ItemId)
                    .IncludeMany(u => u.Units)
                    .IncludeMany(t => t.Taxes, then => then.Include(s => s.ItemTax)).ToOne();
                menuItem.BottleDepositList = DB.Select<SettingBottleDeposit>().Where(i => i.Id == menuItem.BottleDepositId).ToOne();
                menuItem.ItemSkus = sku;
            }
            if (menuItem != null)
            {
                // The category is read directly from the database with ToOne, not from a loaded
                // Categories list.
                var first = DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToOne();
                string categoryId = first == null ? "" : first.ItemCategory.Id;
                string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                menuItem.CategoryId = categoryId;
                menuItem.DepartmentId = departmentId;
            }

            return ResponseBuilder.WithRouter(Router).Success(menuItem);
        }

        /// <summary>
        /// Matches the PLU against the item's UPC column. Unlike the SKU-based lookups, ItemSkus
        /// here holds every SKU of the item.
        /// </summary>
        public string GetByPLU(string plu)
        {
            var menuItem = DB.Select<MenuItems>().Where(item => item.UPC == plu)
                .IncludeMany(u => u.Units)
                .IncludeMany(t => t.Taxes, then => then.Include(s => s.ItemTax)).ToOne();
            if (menuItem != null)
            {
                menuItem.BottleDepositList = DB.Select<SettingBottleDeposit>().Where(i => i.Id == menuItem.BottleDepositId).ToOne();
                menuItem.ItemSkus = DB.Select<MenuItemSku>().Where(s => s.ItemId == menuItem.Id).ToList();
                var first = DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToOne();
                string categoryId = first == null ? "" : first.ItemCategory.Id;
                string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                menuItem.CategoryId = categoryId;
                menuItem.DepartmentId = departmentId;
            }

            return ResponseBuilder.WithRouter(Router).Success(menuItem);
        }
        public string BulkUpate()
        {
            // The body is a JSON array of item ids, and each matching item gets IsEbt = v.
            var itemIds = SerializeData.DeserializeObject<List<string>>(Data);
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // A missing v means 0; a present non-numeric value makes int.Parse throw
            // FormatException. For example, "v=1" with body ["a","b"] sets IsEbt to 1 on both
            // items and returns the affected row count.
            int v = query.Get("v") == null ? 0 : int.Parse(query.Get("v"));
            var affect = DB.Update<MenuItems>().Set(m => m.IsEbt, v).Where(m => itemIds.Contains(m.Id)).ExecuteAffrows();
            return ResponseBuilder.WithRouter(Router).Success(affect);
        }
        public string PriceIncrement()
        {
            // A Set with an == expression is FreeSql's form for assigning a computed value, so the
            // new price is computed in SQL for every SKU with a non-empty Id. With CdpRate 0.04,
            // 9.60 becomes 9.60 / 0.96 = 10.00. A rate of 1 makes the divisor zero.
            var affect = DB.Update<MenuItemSku>().Set(m => m.SkuPrice == m.SkuPrice / (1 - ParameterCache.CdpRate)).Where(m => !string.IsNullOrEmpty(m.Id)).ExecuteAffrows();
            return ResponseBuilder.WithRouter(Router).Success(affect);
        }
        public string PriceDecrement()
        {
            // Uses the same factor as PriceIncrement: with 0.04, 10.00 becomes 9.60. One increment
            // followed by one decrement gives back the original price, apart from rounding.
            var affect = DB.Update<MenuItemSku>().Set(m => m.SkuPrice == m.SkuPrice * (1 - ParameterCache.CdpRate)).Where(m => !string.IsNullOrEmpty(m.Id)).ExecuteAffrows();
            return ResponseBuilder.WithRouter(Router).Success(affect);
        }
        public string GetByName(string name)
        {
            // Matches a substring of the name, with no paging. SKUs come sorted by Sort; taxes are
            // loaded without their ItemTax details.
            var menuItems = DB.Select<MenuItems>().Where(item => item.Name.Contains(name))
                .IncludeMany(u => u.Units)
                .IncludeMany(t => t.Taxes)
                .IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort))
                .ToList();
            return ResponseBuilder.WithRouter(Router).Success(menuItems);
        }
        public string SetStockOut(string status)
        {
            // A null or empty status is rejected before any update.
            if (string.IsNullOrEmpty(status)) return ResponseBuilder.WithRouter(Router).Error("status can not be null");
            else
            {
                int v = 0;
                // Only "1" sets the flag to 1; any other non-empty value clears it to 0.
                if (status == "1") v = 1;
                // Touches every SKU whose Status is 1 and leaves the others as they are. The
                // response is "Done" whatever the affected count is.
                DB.Update<MenuItemSku>().Set(s => s.IsStockOut, v).Where(item => item.Status == 1).ExecuteAffrows();
                return ResponseBuilder.WithRouter(Router).Success("Done");
            }

        }
        /// <summary>
        /// Tries up to six lookups in a fixed order: exact abbreviation, barcode, UPC, SKU code,
        /// name substring, then translated name substring. Each stage runs only while data is still
        /// empty, so the first stage with a hit decides the result.
        /// </summary>
        public string SearchItem(string Parameters)
        {
            MenuItems? menuItem;
            var query = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
            // An empty supplierId turns off the supplier join in every stage.
            var supplierId = query.Get("supplierId") == null ? "" : query.Get("supplierId");
            var keywords = query.Get("keywords");
            List<MenuItems> data = new List<MenuItems>();
            // Empty keywords return an empty list without querying.
            if (string.IsNullOrEmpty(keywords)) return ResponseBuilder.WithRouter(Router).Success(data);
            else
            {
                menuItem = null;
                if (!data.Any())
                {
                    var selectItem = DB.Select<MenuItems>();
                    // The inner join keeps only items linked to the given supplier. The same join
                    // is added at each stage before that stage's Where.
                    if (!string.IsNullOrEmpty(supplierId)) selectItem.InnerJoin<MenuItemSupplier>((menu, supplier) => supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);
                    // Stage one is an exact abbreviation match, with language rows limited to the
                    // "menu_item" key.
                    data = selectItem
                   .Where(item => item.Abbreviation == keywords)
                   .IncludeMany(lang => lang.Languages, then => then.Where(k => k.Key == "menu_item"))
                  .IncludeMany(u => u.Units)
                  .IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax))
                  .IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort))
                  .ToList();
                }
                // Stage two matches a barcode, building the same shape as GetByBarcode plus
                // languages. If the supplier join excludes the item, menuItem stays null, nothing
                // is added, and the next stage runs.
                if (!data.Any())
                {
                    var skus = DB.Select<MenuItemSku>().Where(item => item.Barcode == keywords).ToList();
                    if (skus != null && skus.Any())
                    {
                        var select = DB.Select<MenuItems>();
                        if (!string.IsNullOrEmpty(supplierId)) select.InnerJoin<MenuItemSupplier>((menu, supplier) => supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);
                        select.IncludeMany(u => u.Units);
                        select.Where(item => item.Id == skus[0].ItemId);
                        select.Include(i => i.Brand);
                        select.Include(i => i.BottleDepositList);
                        select.IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort));
                        select.IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax));
                        select.IncludeMany(lang => lang.Languages, then => then.Where(k => k.Key == "menu_item"));
                        menuItem = select.ToOne();
                        if (menuItem != null)
                        {
                            var categories = DB.Select<MenuCategoriesToItems>().Where(category => category.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToList();
                            var printers = DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == menuItem.Id).Include(c => c.ItemPrinter).ToList();
                            var languages = DB.Select<MenuLanguage>().Where(language => language.ItemId == menuItem.Id).Where(language => language.Key == "menu_item").ToList();
                            menuItem.Categories = categories;
                            menuItem.Printers = printers;
                            menuItem.Languages = languages;
                            menuItem.MenuItemSuppliers = DB.Select<MenuItemSupplier>().Where(s => s.ItemId == menuItem.Id).Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
                            menuItem.ItemSkus = skus;
                        }
                    }
                    if (menuItem != null)
                    {
                        var first = menuItem.Categories.FirstOrDefault();
                        string categoryId = first == null ? "" : first.ItemCategory.Id;
                        string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                        menuItem.CategoryId = categoryId;
                        menuItem.DepartmentId = departmentId;
                    }
                    if (menuItem != null) data.Add(menuItem);
                }
                // Stage three matches the UPC column and attaches every SKU of the item.
                if (!data.Any())
                {
                    var selectItem = DB.Select<MenuItems>();
                    if (!string.IsNullOrEmpty(supplierId)) selectItem.InnerJoin<MenuItemSupplier>((menu, supplier) => supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);
                    menuItem = selectItem.Where(item => item.UPC == keywords)
                    .IncludeMany(u => u.Units)
                    .IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax))
                    .IncludeMany(lang => lang.Languages, then => then.Where(k => k.Key == "menu_item")).ToOne();
                    if (menuItem != null)
                    {
                        menuItem.BottleDepositList = DB.Select<SettingBottleDeposit>().Where(i => i.Id == menuItem.BottleDepositId).ToOne();
                        menuItem.ItemSkus = DB.Select<MenuItemSku>().Where(s => s.ItemId == menuItem.Id).ToList();
                        var first = DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToOne();
                        string categoryId = first == null ? "" : first.ItemCategory.Id;
                        string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                        menuItem.CategoryId = categoryId;
                        menuItem.DepartmentId = departmentId;
                    }
                    if (menuItem != null) data.Add(menuItem);
                }
                // Stage four matches the SKU code; ItemSkus keeps only the matched SKUs.
                if (!data.Any())
                {
                    var sku = DB.Select<MenuItemSku>().Where(item => item.SkuCode == keywords).ToList();
                    if (sku != null && sku.Any())
                    {
                        var select = DB.Select<MenuItems>();
                        if (!string.IsNullOrEmpty(supplierId)) select.InnerJoin<MenuItemSupplier>((menu, supplier) => supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);

                        menuItem = select.Where(item => item.Id == sku[0].ItemId)
                        .IncludeMany(u => u.Units)
                        .IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax))
                        .IncludeMany(lang => lang.Languages, then => then.Where(k => k.Key == "menu_item")).ToOne();
                        if (menuItem != null)
                        {
                            menuItem.BottleDepositList = DB.Select<SettingBottleDeposit>().Where(i => i.Id == menuItem.BottleDepositId).ToOne();
                            menuItem.ItemSkus = sku;
                        }
                    }
                    if (menuItem != null)
                    {
                        var first = DB.Select<MenuCategoriesToItems>().Where(c => c.ItemId == menuItem.Id).Include(c => c.ItemCategory).ToOne();
                        string categoryId = first == null ? "" : first.ItemCategory.Id;
                        string departmentId = first == null ? "" : first.ItemCategory.DepartmentId;
                        menuItem.CategoryId = categoryId;
                        menuItem.DepartmentId = departmentId;
                    }
                    if (menuItem != null) data.Add(menuItem);
                }
                // Stage five is a name substring match and can return many items.
                if (!data.Any())
                {
                    var selectItem = DB.Select<MenuItems>();
                    if (!string.IsNullOrEmpty(supplierId)) selectItem.InnerJoin<MenuItemSupplier>((menu, supplier) => supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);
                    data = selectItem
                   .Where(item => item.Name.Contains(keywords))
                   .IncludeMany(lang => lang.Languages, then => then.Where(k => k.Key == "menu_item"))
                  .IncludeMany(u => u.Units)
                  .IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax))
                  .IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort))
                  .ToList();
                }
                if (!data.Any())
                {
                    // Stage six first loads every "menu_item" language row whose name contains the
                    // keywords. The second query keeps items whose id appears among those rows'
                    // ItemIds.
                    var items = DB.Select<MenuLanguage>().Where(k => k.Key == "menu_item" && k.Name.Contains(keywords))
                    .ToList();
                    var select = DB.Select<MenuItems>();
                    if (!string.IsNullOrEmpty(supplierId)) select.InnerJoin<MenuItemSupplier>((menu, supplier) => supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);
                    data = select.Where(i => items.Any(lang => lang.ItemId == i.Id))
                    .IncludeMany(lang => lang.Languages, then => then.Where(k => k.Key == "menu_item"))
                   .IncludeMany(u => u.Units)
                   .IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax))
                   .IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort))
                   .ToList();
                }
                // Returns what the first successful stage found, or an empty list when every stage
                // missed.
                return ResponseBuilder.WithRouter(Router).Success(data);
            }
        }
    }
}
