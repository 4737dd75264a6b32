// ReSharper disable once CheckNamespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FreeSql.Internal.Model;
using NetCoreServer;
using Newtonsoft.Json;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Model.Common;
using telviRo.Repository.Common;
using telviRo.Repository.Services;
using telviRo.Repository.Systems;


namespace telviRo.Repository.Menu;

/// <summary>
/// Handles menu-item requests. It reads, writes and deletes menu items and their linked rows
/// (languages, units, categories, printers, taxes, suppliers and SKUs) through the shared
/// MySqlORM.DB context. Every result is returned as a string built by ResponseBuilder. The
/// constructor copies the request's body, router, query parameters and station into properties, and
/// most methods then work from Data (the JSON body) or from a query string. Create, QuickUpdate and
/// UpdateOrCreate run in one transaction and upsert the item first, so that its Id can be stamped
/// onto each child row before the children are written. The list methods share one pattern: parse
/// page, perpage and filter, build a FreeSql select, count the total, page the query, attach the
/// children, and wrap the list together with that total.
/// </summary>
public class ItemRepository
{
    /// <summary>
    /// Read by the constructor together with IsLogin. A null request Method is compared as the
    /// empty string, so a null Method only matches an empty entry in this list.
    /// </summary>
    public List<string> IgnoreLogin { get; set; } = new();
    /// <summary>
    /// Created once per repository in the constructor, with the request's recall value and station
    /// already set. Each method calls WithRouter(Router) on it before Success or Error, so every
    /// reply carries the same recall, station and router.
    /// </summary>
    private ResponseBuilder ResponseBuilder { get; set; }

    /// <summary>
    /// Request body turned into a string with ToString, or null when the request has no body.
    /// Create, Update, QuickUpdate, UpdateOrCreate, PrintLabel and SortItems deserialize their
    /// payload from it.
    /// </summary>
    public string Data { get; set; }
    public string Key { get; set; }
    public string Token { get; set; }
    public string UserId { get; set; }
    public string Router { get; set; }
    /// <summary>
    /// Query-string text such as "page=2&amp;perpage=20&amp;filter=...", parsed by GetAll,
    /// GetAllForPromotion and GetKitchenPrintItem. GetAllByFilter, GetAllBySku, GetAllByCategory
    /// and GetPageByCategory take a parameter of the same name, which hides this property inside
    /// those methods.
    /// </summary>
    public string Parameters { get; set; }
    public string Recall { get; set; }
    /// <summary>
    /// Never null after construction, because a missing station becomes the empty string. It is
    /// passed to the response builder, copied onto print-label payloads and handed to
    /// PrinterService.
    /// </summary>
    public string StationId { get; set; }

    /// <summary>
    /// Read by the constructor's login check. The constructor never assigns it.
    /// </summary>
    public bool IsLogin { get; set; }

    public TcpSession TcpSession { get; set; }


    /// <summary>
    /// Copies the request fields this class needs into properties and prepares the shared
    /// ResponseBuilder. It must run before any other method, because every method reads Router and
    /// ResponseBuilder and many read Data or Parameters.
    /// </summary>
    public ItemRepository(RequestModel request)
    {
        // The check runs before any property is copied, so a rejected request leaves the object
        // unbuilt and the InvalidOperationException reaches the caller.
        if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            throw new InvalidOperationException("Login Failed");

        // A null Body leaves Data null. The deserializing methods then receive null instead of a
        // JSON string.
        Data = request.Body?.ToString();
        Key = request.Key;
        Token = request.Token;
        Router = request.Router;
        Parameters = request.Parameters;
        UserId = request.UserId;
        // The empty-string fallback lets SetStation, PrinterService and the label payload use
        // StationId without null checks.
        StationId = request.StationId ?? string.Empty;

        ResponseBuilder = new ResponseBuilder();

        // SetRecall and SetStation return the builder, so the calls chain. A missing Recall is
        // sent as the empty string.
        ResponseBuilder
            .SetRecall(request.Recall ?? string.Empty)
            .SetStation(StationId);
    }

    /// <summary>
    ///     get one item
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string GetOne(string id)
    {
        // Loads a single item and its Units by Id. ToOne yields null when no row matches, which
        // selects the error reply below.
        var response = MySqlORM.DB
            .Select<MenuItems>()
            .IncludeMany(u => u.Units)
            .Where(item => item.Id == id)
            .ToOne();

        // The entity goes into Success as loaded, with only Units attached. GetOneDetail is the
        // method that fills in categories, printers, taxes and the other links.
        if (response != null) return ResponseBuilder.WithRouter(Router).Success(response);
        return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
    }

    /// <summary>
    ///     get item by skus
    /// </summary>
    /// <returns></returns>
    public string GetAll()
    {
        // Stays null unless the query string carries a filter parameter. A null value skips the
        // dynamic WHERE below.
        DynamicFilterInfo dynamicFilterInfo = null;

        // A null Parameters is parsed as an empty query, so each Get call below returns null and
        // the defaults apply.
        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // A missing or non-numeric page becomes 0, which turns paging off. For example,
        // "page=2&perpage=20" asks for the second block of 20 rows, i.e. rows 21 to 40 of the
        // ordered result. perpage defaults to 10 but matters only when page is above 0.
        var page = int.TryParse(query_string.Get("page"), out var pPage) ? pPage : 0;
        var perpage = int.TryParse(query_string.Get("perpage"), out var pPerpage) ? pPerpage : 10;
        var filter = query_string.Get("filter");
        // The filter value is JSON for a FreeSql DynamicFilterInfo. This call is not inside a try
        // block, so malformed JSON throws out of the method instead of producing an error reply.
        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = MySqlORM.DB.Select<MenuItems>();

        // Eager-loads units, brand, suppliers with their supplier record, and category links with
        // their category and departments. The Any() condition keeps only items that have at least
        // one SKU row.
        select
            .IncludeMany(u => u.Units)
            .Include(u => u.Brand)
            .IncludeMany(u => u.MenuItemSuppliers, then => then.Include(uu => uu.ItemSupplier))
            .IncludeMany(c => c.Categories, then => then.Include(cc => cc.ItemCategory).Include(dd => dd.Departments))
            .IncludeMany(sku => sku.ItemSkus)
            .Where(i => i.ItemSkus.Any());

        // The client-supplied dynamic filter is applied only when it holds at least one condition.
        // An empty filter object therefore leaves the query unchanged.
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
            select.WhereDynamicFilter(dynamicFilterInfo);

        select.Include(i => i.BottleDepositList);

        // Counting before Page gives the total of all matching items, not the size of the current
        // page. The client needs that total to compute the number of pages.
        select.Count(out var total);

        // Both values must be positive to page. With page=0, the whole filtered set is returned in
        // one reply.
        if (page > 0 && perpage > 0) select.Page(page, perpage);

        select.OrderByDescending(c => c.Id);

        // Runs the query. The includes above are resolved at this point, so each returned item
        // already has its units, brand, suppliers, categories, SKUs and bottle deposit.
        var results = select.ToList();

        // WithTotal carries the pre-paging count from above next to the page of results.
        return ResponseBuilder
                .WithRouter(Router)
                .WithTotal(total)
                .Success(results);
    }

    /// <summary>
    ///     get item by skus
    /// </summary>
    /// <returns></returns>
    public string GetAllForPromotion()
    {
        // Works like GetAll, but eager-loads only SKUs and the bottle deposit, so the reply is
        // lighter for promotion screens.
        DynamicFilterInfo dynamicFilterInfo = null;

        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // Same defaults as GetAll: no page means no paging, and perpage falls back to 10.
        var page = int.TryParse(query_string.Get("page"), out var pPage) ? pPage : 0;
        var perpage = int.TryParse(query_string.Get("perpage"), out var pPerpage) ? pPerpage : 10;
        // Unlike page and perpage, promotionId uses int.Parse. A non-numeric value therefore
        // throws FormatException out of the method. A missing value becomes 0.
        var promotionId = query_string.Get("promotionId") == null
            ? 0
            : int.Parse(query_string.Get("promotionId"));

        var filter = query_string.Get("filter");
        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        // The SKU include and the Any() condition limit the result to items that have at least one
        // SKU.
        var select = MySqlORM.DB.Select<MenuItems>()
            .IncludeMany(sku => sku.ItemSkus)
            .Where(i => i.ItemSkus.Any());

        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
            select.WhereDynamicFilter(dynamicFilterInfo);

        select.Include(i => i.BottleDepositList);

        // The total is taken before paging, so it covers every matching item.
        select.Count(out var total);

        if (page > 0 && perpage > 0) select.Page(page, perpage);

        select.OrderByDescending(c => c.Id);

        var results = select.ToList();
        var test = CSRedisORM.DB.Get($"PromotionCombined-{promotionId}");


        // The reply holds the item list and the pre-paging total.
        return ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(results);
    }

    /// <summary>
    ///     create item
    /// </summary>
    /// <returns></returns>
    public string Create()
    {
        // Collects the rows exactly as the database returns them, so the reply carries generated
        // Ids rather than the client's input.
        var response = new MenuItemCombineModel();
        try
        {
            // Deserialization happens inside the try block, so a malformed body becomes an Error
            // reply with the parser's message.
            var itemModel = SerializeData.DeserializeObject<MenuItemCombineModel>(Data);

            // All writes below share one transaction. An exception thrown inside undoes the writes
            // and reaches the catch, which returns its message.
            MySqlORM.DB.Transaction(() =>
            {
                // The item is upserted first, because every child row below needs the item's Id.
                // For a new item, that Id is only known after this call.
                response.Item = MySqlORM.DB.GetRepository<MenuItems>().InsertOrUpdate(itemModel.Item);

                // Language rows are upserted and never pruned here, so stored translations that
                // are missing from the payload remain.
                if (itemModel.Item.Languages != null)
                {
                    var languages = new List<MenuLanguage>();
                    foreach (var language in itemModel.Item.Languages)
                    {
                        // Language rows live in a table shared by several kinds of record. The
                        // "menu_item" key marks these rows, and every reader in this class filters
                        // on it.
                        language.Key = "menu_item";
                        language.ItemId = response.Item.Id;
                        var resLanguage = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(language);
                        languages.Add(resLanguage);
                    }

                    response.Item.Languages = languages;
                }

                // Category links are upserted without deleting links missing from the payload.
                // QuickUpdate and UpdateOrCreate are the methods that remove stale links.
                if (itemModel.Categories != null)
                {
                    var categories = new List<MenuCategoriesToItems>();
                    foreach (var category in itemModel.Categories)
                    {
                        category.ItemId = response.Item.Id;
                        var resCategory = MySqlORM.DB.GetRepository<MenuCategoriesToItems>().InsertOrUpdate(category);
                        categories.Add(resCategory);
                    }

                    response.Categories = categories;
                }

                // Printer links are upserted only. Existing printer links that are absent from the
                // payload stay in place.
                if (itemModel.Printers != null)
                {
                    var printers = new List<MenuItemToPrinters>();
                    foreach (var printer in itemModel.Printers)
                    {
                        printer.ItemId = response.Item.Id;
                        var resPrinter = MySqlORM.DB.GetRepository<MenuItemToPrinters>().InsertOrUpdate(printer);
                        printers.Add(resPrinter);
                    }

                    response.Printers = printers;
                }

                // Tax links are upserted the same way, with no deletion of links left out of the
                // payload.
                if (itemModel.Tax != null)
                {
                    var taxes = new List<MenuItemToTax>();
                    foreach (var tax in itemModel.Tax)
                    {
                        tax.ItemId = response.Item.Id;
                        var resTaxes = MySqlORM.DB.GetRepository<MenuItemToTax>().InsertOrUpdate(tax);
                        taxes.Add(resTaxes);
                    }

                    response.Tax = taxes;
                }

                // A null supplier list leaves stored suppliers untouched. A non-empty list
                // replaces them, and an empty list removes them all.
                if (itemModel.Suppliers != null)
                {
                    var suppliers = new List<MenuItemSupplier>();
                    if (itemModel.Suppliers.Count > 0)
                    {
                        // The stored supplier Ids are read before any upsert, so rows inserted by
                        // this request cannot be mistaken for stale ones.
                        var menuSuppliers = MySqlORM.DB.Select<MenuItemSupplier>()
                            .Where(m => m.ItemId == response.Item.Id).ToList(o => o.Id);
                        var newMenuSuppliers = new List<string>();

                        foreach (var supplier in itemModel.Suppliers)
                        {
                            supplier.ItemId = response.Item.Id;
                            var resSupplier = MySqlORM.DB.GetRepository<MenuItemSupplier>().InsertOrUpdate(supplier);
                            suppliers.Add(resSupplier);
                            // The collected Ids are the ones returned by the database. This covers
                            // rows that had no Id in the payload and were given one on insert.
                            newMenuSuppliers.Add(resSupplier.Id);
                        }

                        /* delete suppliers which not contain in payload */
                        var suppliersExceptAync = menuSuppliers.Except(newMenuSuppliers).ToList();
                        // Example: stored Ids {a,b,c} and returned Ids {a,c,d} give Except = {b},
                        // so only b is deleted.
                        if (suppliersExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemSupplier>(suppliersExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        // An explicit empty list deletes every supplier link of the item.
                        MySqlORM.DB.Delete<MenuItemSupplier>().Where(p => p.ItemId == response.Item.Id)
                            .ExecuteAffrows();
                    }

                    response.Suppliers = suppliers;
                }

                // Each SKU is tied to the item, given a Key computed by ProductService from its
                // variants, and given a SkuCode if it has none. It is then upserted.
                if (itemModel.Sku != null)
                {
                    var mskus = new List<MenuItemSku>();
                    foreach (var sku in itemModel.Sku)
                    {
                        sku.ItemId = response.Item.Id;
                        // The Key is recomputed from Variants on every save, so a Key sent by the
                        // client is overwritten.
                        sku.Key = ProductService.KeyGenerator(sku.Variants);

                        // A SkuCode supplied by the client is kept. A code is generated from the
                        // variants and item Id only when the field is null or empty.
                        if (string.IsNullOrEmpty(sku.SkuCode))
                        {
                            sku.SkuCode = ProductService.SkuGenerator(sku.Variants, response.Item.Id);
                        }

                        // An empty barcode is stored as NULL instead of as an empty string.
                        if (string.IsNullOrEmpty(sku.Barcode))
                        {
                            sku.Barcode = null;
                        }

                        MenuItemSku res = MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(sku);
                        mskus.Add(res);
                    }

                    response.Sku = mskus;
                }
            });
        }
        catch (Exception exception)
        {
            // Any failure, from parsing or inside the rolled-back transaction, is returned as an
            // Error reply carrying the exception message.
            return ResponseBuilder.WithRouter(Router).Error(exception.Message);
        }

        return ResponseBuilder.WithRouter(Router).Success(response);
    }

    /// <summary>
    ///     update by item
    /// </summary>
    /// <returns></returns>
    public string Update()
    {
        // Only the MenuItems row is touched. Child collections in the payload are ignored by this
        // method.
        var menuItems = SerializeData.DeserializeObject<MenuItems>(Data);

        // SetSource updates the row matched by the payload's primary key, writing the payload's
        // column values. ExecuteAffrows returns the number of rows changed.
        var response = MySqlORM.DB.Update<MenuItems>()
            .SetSource(menuItems)
            .ExecuteAffrows();

        // A count of 0 means no row matched the payload's Id, and the method reports "Update
        // Failed".
        if (response > 0) return ResponseBuilder.WithRouter(Router).Success(response);
        return ResponseBuilder.WithRouter(Router).Error("Update Failed");
    }

    /// <summary>
    ///     fast update menu item
    /// </summary>
    /// <returns></returns>
    public string QuickUpdate()
    {
        // Holds the rows written during the transaction. After commit, its Item is reloaded with
        // all links for the reply.
        var responseItem = new MenuItemCombineModel();
        List<MenuItems> response;

        try
        {
            var itemModel = SerializeData.DeserializeObject<MenuItemCombineModel>(Data);
            // Rejects a body that is null, has no Item, or has the Id "0". The throw happens
            // inside the try block, so the caller gets an Error reply reading "Data Error".
            if (!(itemModel is {Item: { }}) || itemModel.Item.Id == "0") throw new InvalidOperationException("Data Error");

            MySqlORM.DB.Transaction(() =>
            {
                // Upserts the item first so that its Id is available to every child collection
                // below.
                responseItem.Item = MySqlORM.DB.GetRepository<MenuItems>().InsertOrUpdate(itemModel.Item);

                // Languages are upserted only. Stored translations are not removed when they are
                // absent from the payload.
                if (itemModel.Item.Languages != null)
                {
                    var languages = new List<MenuLanguage>();
                    foreach (var language in itemModel.Item.Languages)
                    {
                        language.Key = "menu_item";
                        language.ItemId = responseItem.Item.Id;
                        var resLanguage = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(language);
                        languages.Add(resLanguage);
                    }

                    responseItem.Item.Languages = languages;
                }

                // Reconciles category links. Null leaves them as stored, an empty list deletes all
                // of them, and a non-empty list upserts the payload and deletes stored links whose
                // Ids were not returned.
                if (itemModel.Categories != null)
                {
                    var categories = new List<MenuCategoriesToItems>();
                    if (itemModel.Categories.Count > 0)
                    {
                        // The stored link Ids are captured before the upserts, so new rows do not
                        // count as stale.
                        var menuCategories = MySqlORM.DB.Select<MenuCategoriesToItems>()
                            .Where(m => m.ItemId == responseItem.Item.Id).ToList(o => o.Id);
                        var newMenuCategories = new List<string>();
                        foreach (var category in itemModel.Categories)
                        {
                            category.ItemId = responseItem.Item.Id;
                            var resCategory = MySqlORM.DB.GetRepository<MenuCategoriesToItems>()
                                .InsertOrUpdate(category);
                            categories.Add(resCategory);
                            newMenuCategories.Add(resCategory.Id);
                        }

                        /* delete categories which not contain in payload */
                        var categoriesExceptAync = menuCategories.Except(newMenuCategories).ToList();
                        // For example, stored {1,2} and returned {2,5} delete only link 1.
                        if (categoriesExceptAync.Any())
                            MySqlORM.DB.Delete<MenuCategoriesToItems>(categoriesExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        /* if eq 0 delete all categories associate item */
                        MySqlORM.DB.Delete<MenuCategoriesToItems>().Where(p => p.ItemId == responseItem.Item.Id)
                            .ExecuteAffrows();
                    }

                    responseItem.Categories = categories;
                }

                // Printer links follow the same rule: null keeps them, empty deletes all, a list
                // upserts and prunes.
                if (itemModel.Printers != null)
                {
                    var printers = new List<MenuItemToPrinters>();
                    if (itemModel.Printers.Count > 0)
                    {
                        var menuPrinters = MySqlORM.DB.Select<MenuItemToPrinters>()
                            .Where(m => m.ItemId == responseItem.Item.Id).ToList(o => o.Id);
                        var newMenuPrinters = new List<string>();
                        foreach (var printer in itemModel.Printers)
                        {
                            printer.ItemId = responseItem.Item.Id;
                            var resPrinter = MySqlORM.DB.GetRepository<MenuItemToPrinters>().InsertOrUpdate(printer);
                            printers.Add(resPrinter);
                            newMenuPrinters.Add(resPrinter.Id);
                        }

                        /* delete printers which not contain in payload */
                        var printersExceptAync = menuPrinters.Except(newMenuPrinters).ToList();
                        if (printersExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemToPrinters>(printersExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        /* if eq 0 delete all printers associate item */
                        MySqlORM.DB.Delete<MenuItemToPrinters>().Where(p => p.ItemId == responseItem.Item.Id)
                            .ExecuteAffrows();
                    }

                    responseItem.Printers = printers;
                }

                // Tax links are reconciled the same way, with stored Ids read before the upserts.
                if (itemModel.Tax != null)
                {
                    var taxes = new List<MenuItemToTax>();
                    if (itemModel.Tax.Count > 0)
                    {
                        var menuTaxes = MySqlORM.DB.Select<MenuItemToTax>().Where(m => m.ItemId == responseItem.Item.Id)
                            .ToList(o => o.Id);
                        var newMenuTaxes = new List<string>();

                        foreach (var tax in itemModel.Tax)
                        {
                            tax.ItemId = responseItem.Item.Id;
                            var resTaxes = MySqlORM.DB.GetRepository<MenuItemToTax>().InsertOrUpdate(tax);
                            taxes.Add(resTaxes);
                            newMenuTaxes.Add(resTaxes.Id);
                        }

                        /* delete taxes which not contain in payload */
                        var taxesExceptAync = menuTaxes.Except(newMenuTaxes).ToList();
                        if (taxesExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemToTax>(taxesExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        // An empty tax list removes every tax link of this item.
                        MySqlORM.DB.Delete<MenuItemToTax>().Where(p => p.ItemId == responseItem.Item.Id)
                            .ExecuteAffrows();
                    }

                    responseItem.Tax = taxes;
                }

                // Supplier links are reconciled the same way as categories, printers and taxes.
                if (itemModel.Suppliers != null)
                {
                    var suppliers = new List<MenuItemSupplier>();
                    if (itemModel.Suppliers.Count > 0)
                    {
                        var menuSuppliers = MySqlORM.DB.Select<MenuItemSupplier>()
                            .Where(m => m.ItemId == responseItem.Item.Id).ToList(o => o.Id);
                        var newMenuSuppliers = new List<string>();

                        foreach (var supplier in itemModel.Suppliers)
                        {
                            supplier.ItemId = responseItem.Item.Id;
                            var resSupplier = MySqlORM.DB.GetRepository<MenuItemSupplier>().InsertOrUpdate(supplier);
                            suppliers.Add(resSupplier);
                            newMenuSuppliers.Add(resSupplier.Id);
                        }

                        /* delete suppliers which not contain in payload */
                        var suppliersExceptAync = menuSuppliers.Except(newMenuSuppliers).ToList();
                        if (suppliersExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemSupplier>(suppliersExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        /* if eq 0 delete all suppliers for item */
                        MySqlORM.DB.Delete<MenuItemSupplier>().Where(p => p.ItemId == responseItem.Item.Id)
                            .ExecuteAffrows();
                    }

                    responseItem.Suppliers = suppliers;
                }

                // SKUs are reconciled too. Stored SKUs whose Ids are not returned by the upserts
                // are deleted.
                if (itemModel.Sku != null)
                {
                    var mskus = new List<MenuItemSku>();
                    if (itemModel.Sku.Count > 0)
                    {
                        var menuSkus = MySqlORM.DB.Select<MenuItemSku>().Where(m => m.ItemId == responseItem.Item.Id)
                            .ToList(o => o.Id);
                        var newMenuSkus = new List<string>();
                        foreach (var sku in itemModel.Sku)
                        {
                            sku.ItemId = responseItem.Item.Id;
                            // A missing SkuCode is generated from the SKU's variants and the item
                            // Id. A supplied code is kept.
                            if (string.IsNullOrEmpty(sku.SkuCode))
                            {
                                sku.SkuCode = ProductService.SkuGenerator(sku.Variants, responseItem.Item.Id);
                            }

                            // An empty barcode string is saved as NULL.
                            if (string.IsNullOrEmpty(sku.Barcode))
                            {
                                sku.Barcode = null;
                            }

                            // The Key is always recomputed from the variants, so it follows any
                            // change to them.
                            sku.Key = ProductService.KeyGenerator(sku.Variants);
                            var res = MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(sku);
                            mskus.Add(res);
                            newMenuSkus.Add(res.Id);
                        }

                        /* delete skus which not contain in payload */
                        var skusExceptAync = menuSkus.Except(newMenuSkus).ToList();
                        // Only SKUs that were stored before this call and are absent from the
                        // upsert results are deleted.
                        if (skusExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemSku>(skusExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        /* if eq 0 delete all skus for item */
                        MySqlORM.DB.Delete<MenuItemSku>().Where(p => p.ItemId == responseItem.Item.Id)
                            .ExecuteAffrows();
                    }
                    // The reply's SKU list holds the upserted rows only. The reload below replaces
                    // it with the stored SKUs in Sort order.
                    responseItem.Sku = mskus;
                }
            });
        }
        catch (Exception exception)
        {
            // Returns the message of any exception from parsing, validation or the rolled-back
            // transaction.
            return ResponseBuilder.WithRouter(Router).Error(exception.Message);
        }

        // Reached only after a successful commit. The item's links are read back from the database
        // so the reply shows the stored state, not the payload.
        response = new List<MenuItems>();
        // This is the entity returned by the item upsert. The reload below overwrites its link
        // collections.
        var item = responseItem.Item;

        var categoryResults = MySqlORM.DB.Select<MenuCategoriesToItems>()
            .Where(category => category.ItemId == item.Id)
            .Include(c => c.ItemCategory).ToList();

        var taxResults = MySqlORM.DB.Select<MenuItemToTax>().Where(tax => tax.ItemId == item.Id).Include(c => c.ItemTax)
            .ToList();

        var printerResults = MySqlORM.DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == item.Id)
            .Include(c => c.ItemPrinter).ToList();

        // Only language rows tagged "menu_item" belong to menu items, so rows of other kinds that
        // share this ItemId are left out.
        var languageResults = MySqlORM.DB.Select<MenuLanguage>().Where(language => language.ItemId == item.Id)
            .Where(language => language.Key == "menu_item").ToList();
        item.Categories = categoryResults;
        item.Taxes = taxResults;
        // ToOne returns null when the item has no matching bottle deposit, so BottleDepositList
        // can be null in the reply.
        item.BottleDepositList =
            MySqlORM.DB.Select<SettingBottleDeposit>().Where(i => i.Id == item.BottleDepositId).ToOne();
        item.Printers = printerResults;
        item.Languages = languageResults;
        // SKUs and suppliers come back ordered by their Sort column.
        item.ItemSkus = MySqlORM.DB.Select<MenuItemSku>().Where(i => i.ItemId == item.Id).OrderBy(i => i.Sort)
            .ToList();
        item.MenuItemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().Where(s => s.ItemId == item.Id)
            .Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
        // The single item is wrapped in a list, so the reply has the same shape as the list
        // endpoints.
        response.Add(item);
        return ResponseBuilder.WithRouter(Router).Success(response);
    }

    /// <summary>
    ///     update or create item
    /// </summary>
    /// <returns></returns>
    public string UpdateOrCreate()
    {
        // Behaves like QuickUpdate, but it also reconciles Units, accepts any Item Id without
        // checking for "0", and returns the upserted rows instead of reloading the item.
        var response = new MenuItemCombineModel();
        try
        {
            // Parsing sits inside the try block, so a bad body becomes an Error reply.
            var itemModel = SerializeData.DeserializeObject<MenuItemCombineModel>(Data);

            MySqlORM.DB.Transaction(() =>
            {
                // The item row is written first so that its Id can be stamped on every child row.
                response.Item = MySqlORM.DB.GetRepository<MenuItems>().InsertOrUpdate(itemModel.Item);

                // Language rows are tagged "menu_item" and upserted. None are deleted here.
                if (itemModel.Item.Languages != null)
                {
                    var languages = new List<MenuLanguage>();
                    foreach (var language in itemModel.Item.Languages)
                    {
                        language.Key = "menu_item";
                        language.ItemId = response.Item.Id;
                        var resLanguage = MySqlORM.DB.GetRepository<MenuLanguage>().InsertOrUpdate(language);
                        languages.Add(resLanguage);
                    }

                    response.Item.Languages = languages;
                }

                /* get units from current database */
                var currentUnits = MySqlORM.DB.Select<MenuItemUnit>().Where(i => i.ItemId == response.Item.Id)
                    .ToList();

                // A null Units list skips the upsert and leaves the reply's Units as they came
                // back from the item upsert. An empty list sets Units to an empty list, and the
                // pruning step below then deletes every stored unit.
                if (itemModel.Item.Units != null)
                {
                    var units = new List<MenuItemUnit>();
                    // With an empty list, the loop is skipped and units stays empty. That empty
                    // list is what makes the pruning step remove all stored units.
                    if (itemModel.Item.Units.Count > 0)
                    {
                        foreach (var unit in itemModel.Item.Units)
                        {
                            unit.ItemId = response.Item.Id;
                            var resUnit = MySqlORM.DB.GetRepository<MenuItemUnit>().InsertOrUpdate(unit);
                            units.Add(resUnit);
                        }
                    }

                    response.Item.Units = units;
                }

                /* delete units which not contain in payload */
                if (currentUnits.Any() && response.Item.Units != null)
                {
                    // Lists the stored units whose Id is not among the units just written. For
                    // example, stored {u1,u2} and written {u1,u3} delete u2, one DELETE per unit.
                    var unitsToDelete = currentUnits.Where(unit => !response.Item.Units.Any(u => u.Id == unit.Id));
                    if (unitsToDelete.Any())
                        foreach (var unitToDelete in unitsToDelete)
                            MySqlORM.DB.Delete<MenuItemUnit>().Where(i => i.Id == unitToDelete.Id)
                                .ExecuteAffrows();
                }

                // Category links are reconciled. A null list keeps them, an empty list deletes
                // all, and a non-empty list upserts and prunes.
                if (itemModel.Categories != null)
                {
                    var categories = new List<MenuCategoriesToItems>();
                    if (itemModel.Categories != null && itemModel.Categories.Any())
                    {
                        /* get data from current database */

                        var menuCategories = MySqlORM.DB.Select<MenuCategoriesToItems>()
                            .Where(m => m.ItemId == response.Item.Id)
                            .ToList(o => o.Id);

                        var newMenuCategories = new List<string>();

                        foreach (var category in itemModel.Categories)
                        {
                            category.ItemId = response.Item.Id;
                            var resCategory = MySqlORM.DB.GetRepository<MenuCategoriesToItems>()
                                .InsertOrUpdate(category);
                            categories.Add(resCategory);
                            newMenuCategories.Add(resCategory.Id);
                        }

                        /* delete categories which not contain in payload */
                        var categoriesExceptAync = menuCategories.Except(newMenuCategories).ToList();
                        // Only links that existed before this call and were not returned by the
                        // upserts are deleted.
                        if (categoriesExceptAync.Any())
                            MySqlORM.DB.Delete<MenuCategoriesToItems>(categoriesExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        MySqlORM.DB.Delete<MenuCategoriesToItems>().Where(p => p.ItemId == response.Item.Id)
                            .ExecuteAffrows();
                    }

                    response.Categories = categories;
                }

                // Printer links follow the same null, empty and non-empty rule.
                if (itemModel.Printers != null)
                {
                    var printers = new List<MenuItemToPrinters>();
                    if (itemModel.Printers.Count > 0)
                    {
                        var menuPrinters = MySqlORM.DB.Select<MenuItemToPrinters>()
                            .Where(m => m.ItemId == response.Item.Id).ToList(o => o.Id);
                        var newMenuPrinters = new List<string>();
                        foreach (var printer in itemModel.Printers)
                        {
                            printer.ItemId = response.Item.Id;
                            var resPrinter = MySqlORM.DB.GetRepository<MenuItemToPrinters>().InsertOrUpdate(printer);
                            printers.Add(resPrinter);
                            newMenuPrinters.Add(resPrinter.Id);
                        }

                        /* delete printers which not contain in payload */
                        var printersExceptAync = menuPrinters.Except(newMenuPrinters).ToList();
                        if (printersExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemToPrinters>(printersExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        /* if eq 0 delete all printers associate with item */
                        MySqlORM.DB.Delete<MenuItemToPrinters>().Where(p => p.ItemId == response.Item.Id)
                            .ExecuteAffrows();
                    }

                    response.Printers = printers;
                }

                // Tax links follow the same reconciliation rule.
                if (itemModel.Tax != null)
                {
                    var taxes = new List<MenuItemToTax>();
                    if (itemModel.Tax.Count > 0)
                    {
                        var menuTaxes = MySqlORM.DB.Select<MenuItemToTax>().Where(m => m.ItemId == response.Item.Id)
                            .ToList(o => o.Id);
                        var newMenuTaxes = new List<string>();
                        foreach (var tax in itemModel.Tax)
                        {
                            tax.ItemId = response.Item.Id;
                            var resTaxes = MySqlORM.DB.GetRepository<MenuItemToTax>().InsertOrUpdate(tax);
                            taxes.Add(resTaxes);
                            newMenuTaxes.Add(resTaxes.Id);
                        }

                        /* delete taxes which not contain in payload */
                        var taxesExceptAync = menuTaxes.Except(newMenuTaxes).ToList();
                        if (taxesExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemToTax>(taxesExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        MySqlORM.DB.Delete<MenuItemToTax>().Where(p => p.ItemId == response.Item.Id)
                            .ExecuteAffrows();
                    }

                    response.Tax = taxes;
                }


                // Supplier links follow the same reconciliation rule.
                if (itemModel.Suppliers != null)
                {
                    var suppliers = new List<MenuItemSupplier>();
                    if (itemModel.Suppliers.Count > 0)
                    {
                        var menuSuppliers = MySqlORM.DB.Select<MenuItemSupplier>()
                            .Where(m => m.ItemId == response.Item.Id).ToList(o => o.Id);
                        var newMenuSuppliers = new List<string>();

                        foreach (var supplier in itemModel.Suppliers)
                        {
                            supplier.ItemId = response.Item.Id;
                            var resSupplier = MySqlORM.DB.GetRepository<MenuItemSupplier>().InsertOrUpdate(supplier);
                            suppliers.Add(resSupplier);
                            newMenuSuppliers.Add(resSupplier.Id);
                        }

                        /* delete suppliers which not contain in payload */
                        var suppliersExceptAync = menuSuppliers.Except(newMenuSuppliers).ToList();
                        if (suppliersExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemSupplier>(suppliersExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        MySqlORM.DB.Delete<MenuItemSupplier>().Where(p => p.ItemId == response.Item.Id)
                            .ExecuteAffrows();
                    }

                    response.Suppliers = suppliers;
                }

                // SKUs are upserted with generated codes and keys. Stored SKUs missing from the
                // results are then deleted.
                if (itemModel.Sku != null)
                {
                    var mskus = new List<MenuItemSku>();

                    if (itemModel.Sku.Count > 0)
                    {
                        var menuSkus = MySqlORM.DB.Select<MenuItemSku>().Where(m => m.ItemId == response.Item.Id)
                            .ToList(o => o.Id);
                        var newMenuSkus = new List<string>();

                        foreach (var sku in itemModel.Sku)
                        {
                            sku.ItemId = response.Item.Id;
                            // A SkuCode is generated only when the client sent none.
                            if (string.IsNullOrEmpty(sku.SkuCode))
                            {
                                sku.SkuCode = ProductService.SkuGenerator(sku.Variants, response.Item.Id);
                            }

                            if (string.IsNullOrEmpty(sku.Barcode))
                            {
                                sku.Barcode = null;
                            }

                            // The Key is rebuilt from the variants on each save.
                            sku.Key = ProductService.KeyGenerator(sku.Variants);
                            var resSku = MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(sku);
                            mskus.Add(resSku);
                            newMenuSkus.Add(resSku.Id);
                        }

                        /* delete skus which not contain in payload */
                        var skusExceptAync = menuSkus.Except(newMenuSkus).ToList();
                        if (skusExceptAync.Any())
                            MySqlORM.DB.Delete<MenuItemSku>(skusExceptAync)
                                .ExecuteAffrows();
                    }
                    else
                    {
                        // An empty SKU list deletes all SKUs of the item.
                        MySqlORM.DB.Delete<MenuItemSku>().Where(p => p.ItemId == response.Item.Id).ExecuteAffrows();
                    }

                    response.Sku = mskus;
                }
            });
        }
        catch (Exception exception)
        {
            return ResponseBuilder.WithRouter(Router).Error(exception.Message);
        }

        // The reply holds the rows returned by the upserts, not a fresh reload.
        return ResponseBuilder.WithRouter(Router).Success(response);
    }

    /// <summary>
    ///     Remove item by id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string Remove(string id)
    {
        // Set inside the transaction lambda and read after it, to choose between Success and
        // Error.
        var response = 0;
        // The item and its links are deleted in one transaction, so a failing delete undoes the
        // item deletion as well. Exceptions are not caught in this method.
        MySqlORM.DB.Transaction(() =>
        {
            response = MySqlORM.DB.Delete<MenuItems>().Where(item => item.Id == id).ExecuteAffrows();
            // Links are deleted only when an item row was actually removed. An unknown id deletes
            // nothing and returns "Remove Failed".
            if (response > 0)
            {
                MySqlORM.DB.Delete<MenuCategoriesToItems>().Where(item => item.ItemId == id).ExecuteAffrows();
                MySqlORM.DB.Delete<MenuItemSku>().Where(item => item.ItemId == id).ExecuteAffrows();
                MySqlORM.DB.Delete<MenuItemToPrinters>().Where(item => item.ItemId == id)
                    .ExecuteAffrows();
                MySqlORM.DB.Delete<MenuItemToTax>().Where(item => item.ItemId == id)
                    .ExecuteAffrows();
                // The key filter keeps language rows of other kinds that share this ItemId value.
                MySqlORM.DB.Delete<MenuLanguage>().Where(item => item.ItemId == id)
                    .Where(item => item.Key == "menu_item")
                    .ExecuteAffrows();
            }
        });

        // On success, the removed id is echoed back to the client.
        if (response > 0) return ResponseBuilder.WithRouter(Router).Success(id);
        return ResponseBuilder.WithRouter(Router).Error("Remove Failed");
    }

    /// <summary>
    ///     get one item detail
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string GetOneDetail(string id)
    {
        // Declared outside the try block so the final Success can return it.
        MenuItems item = null;
        try
        {
            // Loads the item with its bottle deposit, units, and tax links together with each
            // linked tax record. The remaining links are loaded by the separate queries below.
            item = MySqlORM.DB
                .Select<MenuItems>()
                .Where(item => item.Id == id)
                .Include(i => i.BottleDepositList)
                .IncludeMany(u => u.Units)
                .IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax))
                .ToOne();

            // A missing item returns the same error text as a failed query.
            if (item == null)
                return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");

            // Category links come with their category record, printer links with their printer
            // record, and languages are limited to the "menu_item" key.
            var categoryResults = MySqlORM.DB.Select<MenuCategoriesToItems>()
                .Where(category => category.ItemId == item.Id)
                .Include(c => c.ItemCategory).ToList();

            var printerResults = MySqlORM.DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == item.Id)
                .Include(c => c.ItemPrinter).ToList();
            var languageResults = MySqlORM.DB.Select<MenuLanguage>().Where(language => language.ItemId == item.Id)
                .Where(language => language.Key == "menu_item").ToList();
            item.Categories = categoryResults;
            item.Printers = printerResults;
            item.Languages = languageResults;
            // SKUs and supplier links are sorted by their Sort column so the client sees them in
            // their saved order.
            item.ItemSkus = MySqlORM.DB.Select<MenuItemSku>().Where(i => i.ItemId == item.Id).OrderBy(i => i.Sort)
                .ToList();
            item.MenuItemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().Where(s => s.ItemId == item.Id)
                .Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
        }
        catch (Exception ex)
        {
            // Exceptions are logged with their message only, and the client gets a generic error
            // instead of the exception text.
            LogRecorder.WriteLog(ex.Message);
            return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
        }

        return ResponseBuilder.WithRouter(Router).Success(item);
    }

    /// <summary>
    ///     get all item by filter
    /// </summary>
    /// <param name="Parameters"></param>
    /// <returns></returns>
    public string GetAllByFilter(string Parameters)
    {
        // Reads the method argument, not the Parameters property. A null argument is parsed as an
        // empty query.
        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // A missing page or perpage becomes 0, which turns paging off. A non-numeric value makes
        // int.Parse throw out of the method.
        var page = query_string.Get("page") == null ? 0 : int.Parse(query_string.Get("page"));
        var perpage = query_string.Get("perpage") == null ? 0 : int.Parse(query_string.Get("perpage"));
        // A missing supplierId becomes "". The department and category values stay null when
        // absent, and the checks below treat null and "" alike.
        var supplierId = query_string.Get("supplierId") == null ? "" : query_string.Get("supplierId");
        var departmentId = query_string.Get("departmentId") == null ? null : query_string.Get("departmentId");
        var categoryId = query_string.Get("categoryId") == null ? null : query_string.Get("categoryId");
        var filter = query_string.Get("filter");
        var sortDirection = query_string.Get("sortDirection");
        var sortField = query_string.Get("sortField");

        DynamicFilterInfo dynamicFilterInfo = null;
        // The filter is JSON for FreeSql's DynamicFilterInfo and is applied to MenuItems columns.
        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = MySqlORM.DB.Select<MenuItems>();
        select.IncludeMany(u => u.Units);
        
        if (page > 0 && perpage > 0)
            select.Page(page, perpage);


        // Unlike GetAll, this check also guards against a filter object whose Filters list is
        // null.
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        select.Include(i => i.Brand);
        select.Include(i => i.BottleDepositList);
        // The SKUs attached to each item are ordered by Sort. Tax links come with their tax
        // record.
        select.IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort));
        select.IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax));

        // The inner join keeps only items linked to the given supplier. An item linked to that
        // supplier more than once can match once per link.
        if (!string.IsNullOrEmpty(supplierId))
            select
                .InnerJoin<MenuItemSupplier>((menu, supplier) =>
                    supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);

        // Picks at most one category join. departmentId=3&categoryId=7 requires both to match.
        // departmentId=3 alone filters by department only, and categoryId=7 alone filters by
        // category only. When neither is given, no join is added.
        if (!string.IsNullOrEmpty(departmentId) && !string.IsNullOrEmpty(categoryId) && departmentId != "0" && categoryId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.DepartmentId == departmentId && category.CategoryId == categoryId);
        else if (!string.IsNullOrEmpty(departmentId) && string.IsNullOrEmpty(categoryId) && departmentId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.DepartmentId == departmentId);
        else if (string.IsNullOrEmpty(departmentId) && !string.IsNullOrEmpty(categoryId) && categoryId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.CategoryId == categoryId);

        // The total is counted after the supplier and category joins, so it reflects every filter.
        select.Count(out var total);

        // The sort column and direction come from the sortDirection and sortField parameters, and
        // are passed to MySqlORM.Sort as given.
        select = MySqlORM.Sort<MenuItems>(select, sortDirection, sortField);

        var results = select.ToList();

        var results1 = new List<MenuItems>();
        // Each returned item triggers four more queries, for categories, printers, languages and
        // suppliers. Large pages therefore cost many round trips.
        foreach (var item in results)
        {
            var categoryResults = MySqlORM.DB.Select<MenuCategoriesToItems>()
                .Where(category => category.ItemId == item.Id)
                .Include(c => c.ItemCategory).ToList();

            var printerResults = MySqlORM.DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == item.Id)
                .Include(c => c.ItemPrinter).ToList();
            var languageResults = MySqlORM.DB.Select<MenuLanguage>().Where(language => language.ItemId == item.Id)
                .Where(language => language.Key == "menu_item").ToList();
            item.Categories = categoryResults;
            item.Printers = printerResults;
            item.Languages = languageResults;
            item.MenuItemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().Where(s => s.ItemId == item.Id)
                .Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
            results1.Add(item);

            // SyncFile is called once with each item's Icon value.
            FileManageRepository.SyncFile(item.Icon);
        }

        // The reply carries the enriched items and the total counted before paging.
        var response = ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(results1);

        return response;
    }


    /// <summary>
    /// Like GetAllByFilter, but the dynamic filter is applied to SKU rows. Items are then chosen by
    /// the ItemIds of the matching SKUs.
    /// </summary>
    public string GetAllBySku(string Parameters)
    {
        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // A missing page or perpage becomes 0, which disables paging. A non-numeric value makes
        // int.Parse throw.
        var page = query_string.Get("page") == null ? 0 : int.Parse(query_string.Get("page"));
        var perpage = query_string.Get("perpage") == null ? 0 : int.Parse(query_string.Get("perpage"));
        var supplierId = query_string.Get("supplierId") == null ? "" : query_string.Get("supplierId");
        var departmentId = query_string.Get("departmentId") == null ? null : query_string.Get("departmentId");
        var categoryId = query_string.Get("categoryId") == null ? null : query_string.Get("categoryId");
        var filter = query_string.Get("filter");
        var sortDirection = query_string.Get("sortDirection");
        var sortField = query_string.Get("sortField");

        DynamicFilterInfo dynamicFilterInfo = null;

        var responseItem = new List<MenuItems>();

        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);


        // Filter field names refer to MenuItemSku columns, not MenuItems columns.
        var selectSku = MySqlORM.DB.Select<MenuItemSku>();

        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters != null && dynamicFilterInfo.Filters.Count > 0)
        {
            selectSku.WhereDynamicFilter(dynamicFilterInfo);
        }

        // Without a filter, this collects the ItemId of every SKU. Duplicate Ids are harmless in
        // the Contains test below.
        var ids = selectSku.ToList(a => a.ItemId);

        // When no SKU matches, the method returns an empty list with a total of 0 and runs no item
        // query.
        if (!ids.Any()) return ResponseBuilder.WithRouter(Router).WithTotal(0).Success(responseItem);

        var select = MySqlORM.DB.Select<MenuItems>();

        // Contains is applied as an IN condition over the collected item Ids.
        select.Where(a => ids.Contains(a.Id));
        select.IncludeMany(u => u.Units);

        if (page > 0 && perpage > 0)
            select.Page(page, perpage);

        select.Include(i => i.Brand);
        select.Include(i => i.BottleDepositList);
        select.IncludeMany(i => i.ItemSkus, then => then.OrderBy(i => i.Sort));
        select.IncludeMany(t => t.Taxes, then => then.Include(tt => tt.ItemTax));

        // A supplierId, if given, further limits the items to those linked to that supplier.
        if (!string.IsNullOrEmpty(supplierId))
            select
                .InnerJoin<MenuItemSupplier>((menu, supplier) =>
                    supplier.ItemId == menu.Id && supplier.SupplierId == supplierId);

        // The same department and category selection as GetAllByFilter. At most one category join
        // is added.
        if (!string.IsNullOrEmpty(departmentId) && !string.IsNullOrEmpty(categoryId) && departmentId != "0" && categoryId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.DepartmentId == departmentId && category.CategoryId == categoryId);
        else if (!string.IsNullOrEmpty(departmentId) && string.IsNullOrEmpty(categoryId) && departmentId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.DepartmentId == departmentId);
        else if (string.IsNullOrEmpty(departmentId) && !string.IsNullOrEmpty(categoryId) && categoryId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.CategoryId == categoryId);

        // The total counts items after the SKU, supplier and category conditions.
        select.Count(out var total);

        select = MySqlORM.Sort<MenuItems>(select, sortDirection, sortField);

        var results = select.ToList();

        // Four queries are run per item to attach categories, printers, languages and suppliers.
        foreach (var item in results)
        {
            var categoryResults = MySqlORM.DB.Select<MenuCategoriesToItems>()
                .Where(category => category.ItemId == item.Id)
                .Include(c => c.ItemCategory).ToList();

            var printerResults = MySqlORM.DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == item.Id)
                .Include(c => c.ItemPrinter).ToList();
            var languageResults = MySqlORM.DB.Select<MenuLanguage>().Where(language => language.ItemId == item.Id)
                .Where(language => language.Key == "menu_item").ToList();
            item.Categories = categoryResults;
            item.Printers = printerResults;
            item.Languages = languageResults;
            item.MenuItemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().Where(s => s.ItemId == item.Id)
                .Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
            responseItem.Add(item);
            // SyncFile is called with each returned item's Icon.
            FileManageRepository.SyncFile(item.Icon);
        }

        // Returns the items with the total counted before paging.
        var response = ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(responseItem);

        return response;
    }

    /// <summary>
    ///     get all items by category
    /// </summary>
    /// <param name="Parameters"></param>
    /// <returns></returns>
    public string GetAllByCategory(string Parameters)
    {
        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // page and perpage are required here. int.Parse throws when either is missing or not a
        // number.
        var page = int.Parse(query_string.Get("page"));
        var perpage = int.Parse(query_string.Get("perpage"));
        // The category Id is read from the "id" parameter. An absent value or "0" means no
        // category restriction.
        var categoryId = query_string.Get("id");
        var filter = query_string.Get("filter");
        var sortDirection = query_string.Get("sortDirection");
        var sortField = query_string.Get("sortField");

        DynamicFilterInfo dynamicFilterInfo = null;

        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = MySqlORM.DB.Select<MenuItems>();

        select.IncludeMany(u => u.Units);

        if (page > 0 && perpage > 0) select.Page(page, perpage);

        // Filters is not checked for null before Count is read.
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }

        // The inner join keeps only items linked to the requested category.
        if (!string.IsNullOrEmpty(categoryId) && categoryId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.CategoryId == categoryId);

        // The total is counted after the filter and category join and before paging.
        select.Count(out var total);

        select.Include(i => i.BottleDepositList);

        // The sort column and direction come from sortField and sortDirection.
        select = MySqlORM.Sort<MenuItems>(select, sortDirection, sortField);

        var results = select.ToList();

        var results1 = new List<MenuItems>();

        // Every category link and every "menu_item" language row is loaded once and then filtered
        // in memory for each item. Taxes, printers, SKUs and suppliers are still queried per item.
        var categoryResults = MySqlORM.DB.Select<MenuCategoriesToItems>().Include(c => c.ItemCategory).ToList();
        var languageResults = MySqlORM.DB.Select<MenuLanguage>().Where(language => language.Key == "menu_item")
            .ToList();
        foreach (var item in results)
        {
            // Picks this item's category links from the preloaded set.
            var categories = categoryResults.Where(category => category.ItemId == item.Id).ToList();
            var taxes = MySqlORM.DB.Select<MenuItemToTax>().Where(tax => tax.ItemId == item.Id)
                .Include(c => c.ItemTax).ToList();
            var printers = MySqlORM.DB.Select<MenuItemToPrinters>().Where(printer => printer.ItemId == item.Id)
                .Include(c => c.ItemPrinter).ToList();
            var languages = languageResults.Where(language => language.ItemId == item.Id).ToList();
            item.Categories = categories;
            item.Taxes = taxes;
            item.Printers = printers;
            item.Languages = languages;
            // SKUs and suppliers are ordered by Sort, as in the other detail loaders.
            item.ItemSkus = MySqlORM.DB.Select<MenuItemSku>().Where(i => i.ItemId == item.Id).OrderBy(i => i.Sort)
                .ToList();
            item.MenuItemSuppliers = MySqlORM.DB.Select<MenuItemSupplier>().Where(s => s.ItemId == item.Id)
                .Include(c => c.ItemSupplier).OrderBy(i => i.Sort).ToList();
            results1.Add(item);
            // SyncFile is called with each item's Icon.
            FileManageRepository.SyncFile(item.Icon);
        }

        // The reply holds the enriched page and the total.
        var response = ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(results1);
        return response;
    }

    /// <summary>
    ///     get a page of items by category
    /// </summary>
    /// <param name="Parameters"></param>
    /// <returns></returns>
    public string GetPageByCategory(string Parameters)
    {
        // Stays null unless a sort parameter is given. In that case no explicit ordering is
        // applied.
        List<SortConditionModel>? sortList = null;

        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // Required values: a missing or non-numeric page or perpage makes int.Parse throw.
        var page = int.Parse(query_string.Get("page"));
        var perpage = int.Parse(query_string.Get("perpage"));
        var categoryId = query_string.Get("id");
        var filter = query_string.Get("filter");

        // The sort value is a JSON array of SortConditionModel, which allows several sort
        // conditions at once.
        var sort = query_string.Get("sort");
        if (!string.IsNullOrEmpty(sort))
        {
            sortList = JsonConvert.DeserializeObject<List<SortConditionModel>>(sort);
        }

        DynamicFilterInfo dynamicFilterInfo = null;

        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        var select = MySqlORM.DB.Select<MenuItems>();

        // Bottle deposit, units and SKUs are loaded with the page itself, so the loop below only
        // has to attach categories and languages.
        select.Include(b => b.BottleDepositList);
        select.IncludeMany(u => u.Units);
        select.IncludeMany(u => u.ItemSkus);


        if (page > 0 && perpage > 0) select.Page(page, perpage);

        // Filters is read without a null check.
        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
        {
            select.WhereDynamicFilter(dynamicFilterInfo);
        }


        // Restricts the items to the requested category. An absent id or "0" returns items of
        // every category.
        if (!string.IsNullOrEmpty(categoryId) && categoryId != "0")
            select
                .InnerJoin<MenuCategoriesToItems>((menu, category) =>
                    category.ItemId == menu.Id && category.CategoryId == categoryId);

        // The total is taken after the filter and join.
        select.Count(out var total);

        // The list overload of MySqlORM.Sort is used here, unlike the string-based overload in the
        // other list methods.
        if (sortList != null)
            select = MySqlORM.Sort<MenuItems>(select, sortList);

        var results = select.ToList();

        var results1 = new List<MenuItems>();

        // Loads all category links and all "menu_item" languages once. Each item then takes its
        // own rows from these in memory, so no per-item queries are needed.
        var categoryResults = MySqlORM.DB.Select<MenuCategoriesToItems>().Include(c => c.ItemCategory).ToList();

        var languageResults = MySqlORM.DB.Select<MenuLanguage>().Where(language => language.Key == "menu_item")
            .ToList();
        foreach (var item in results)
        {
            var categories = categoryResults.Where(category => category.ItemId == item.Id).ToList();
            
            var languages = languageResults.Where(language => language.ItemId == item.Id).ToList();
          
            item.Categories = categories;
            item.Languages = languages;

            results1.Add(item);
            // SyncFile is called with each returned item's Icon.
            FileManageRepository.SyncFile(item.Icon);
        }

        // The reply holds the page and the total.
        var response = ResponseBuilder
            .WithRouter(Router)
            .WithTotal(total)
            .Success(results1);
        return response;
    }

    /// <summary>
    /// Lists items that have at least one printer link, together with those links, using the same
    /// paging defaults and filter handling as GetAll.
    /// </summary>
    public string GetKitchenPrintItem(string Parameters)
    {
        DynamicFilterInfo dynamicFilterInfo = null;

        var query_string = HttpUtility.ParseQueryString(Parameters ?? string.Empty);
        // No page means no paging. perpage defaults to 10 and is used only when page is above 0.
        var page = int.TryParse(query_string.Get("page"), out var pPage) ? pPage : 0;
        var perpage = int.TryParse(query_string.Get("perpage"), out var pPerpage) ? pPerpage : 10;
        var filter = query_string.Get("filter");
        if (filter != null) dynamicFilterInfo = JsonConvert.DeserializeObject<DynamicFilterInfo>(filter);

        // The Any() condition drops items that have no printer assignment.
        var select = MySqlORM.DB.Select<MenuItems>()
            .IncludeMany(menu => menu.Printers)
            .Where(m => m.Printers.Any());

        if (dynamicFilterInfo != null && dynamicFilterInfo.Filters.Count > 0)
            select.WhereDynamicFilter(dynamicFilterInfo);

        // The total is counted before paging.
        select.Count(out var total);

        if (page > 0 && perpage > 0) select.Page(page, perpage);

        select.OrderByDescending(c => c.Id);

        // Items are ordered by Id, descending.
        var results = select.ToList();

        return ResponseBuilder.WithRouter(Router).WithTotal(total).Success(results);
    }

    /// <summary>
    /// Reloads the item named in the payload and adds the station, then hands the label request to
    /// PrinterService.
    /// </summary>
    public string PrintLabel()
    {
        // Only the Id of the payload's MenuItems is used for lookup. The other item fields are
        // replaced by the stored row below.
        var labelItem = SerializeData.DeserializeObject<MenuItemPrintLabelModel>(Data);

        // Languages are loaded with the "menu_item" filter, so the label only sees translations
        // that belong to menu items.
        var item = MySqlORM.DB.Select<MenuItems>()
            .Where(i => i.Id == labelItem.MenuItems.Id)
            .IncludeMany(lag => lag.Languages, then => then.Where(l => l.Key == "menu_item"))
            .ToOne();
        // An unknown item Id stops the method before anything is sent to the printer.
        if (item == null) return ResponseBuilder.WithRouter(Router).Error("Item Not Found");

        // The bottle deposit is loaded by its primary key only when the item refers to one.
        if (!string.IsNullOrEmpty(item.BottleDepositId))
            item.BottleDepositList = MySqlORM.DB.Select<SettingBottleDeposit>((item.BottleDepositId)).ToOne();

        // The station from the request overrides any station in the payload, so the label goes to
        // this station's printers.
        labelItem.StationId = StationId;
        labelItem.MenuItems = item;


        // Whatever PrintItemLabel returns is wrapped in Success. A print failure that does not
        // throw still produces a success reply.
        var service = new PrinterService(StationId);
        var res = service.PrintItemLabel(labelItem);
        return ResponseBuilder.WithRouter(Router).Success(res);
    }

    /// <summary>
    /// sort menu items
    /// </summary>
    /// <returns></returns>
    public string SortItems()
    {
        // The payload is a list of items. Only the Id and Sort of each one are used.
        var items = SerializeData.DeserializeObject<List<MenuItems>>(Data);

        // Each item's Sort is written in its own UPDATE without a transaction, so a failure
        // partway leaves the earlier items already reordered. An Id that matches no row changes
        // nothing and raises no error.
        foreach (var item in items)
        {
            MySqlORM.DB.Update<MenuItems>(item.Id).Set(c => c.Sort, item.Sort)
                .ExecuteAffrows();
        }

        // The payload list is echoed back as sent, not reloaded from the database.
        var responseBuilder = ResponseBuilder.WithRouter(Router).Success(items);
        return responseBuilder;
    }
}
