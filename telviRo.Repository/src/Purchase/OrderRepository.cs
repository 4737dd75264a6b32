/*
 * Handles purchase orders stored in MySQL through FreeSql: each order is a PurchaseOrderLists
 * header plus PurchaseOrderItems lines linked by OrderId. Public methods read their input from the
 * request values copied in the constructor (the JSON body in Data, the query string in Parameters,
 * or an id argument) and return the string built by a shared ResponseBuilder. The create and
 * update paths keep an order's lines in step with what the request sends. GenerateOrders drafts
 * orders for low-stock SKUs, ConfirmOrder posts the confirmed quantities into SKU stock and stock
 * logs, and SendOrder or SendSkip write an Excel sheet and flag the order as sent. Cancel sets
 * Status to -1, which the confirm and send methods reject by throwing.
 */
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using FreeSql;
using FreeSql.Internal.Model;
using SnowflakeID;
using telviRo.Repository.Common;
using Newtonsoft.Json;
using System.Web;
using telviRo.Model;
using NetCoreServer;
using telviRo.ShareData;

namespace telviRo.Repository.Purchase
{
    public class OrderRepository
    {
        /// <summary>
        /// Copies the routing, identity and payload values off the request, so the methods below
        /// depend on no state other than these properties. Recall and station are set on the
        /// builder once here, and each method then adds its own router before building the reply.
        /// </summary>
        public OrderRepository(RequestModel request)
        {
            if (!this.IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty))
            {
                throw new InvalidOperationException("Login Failed");
            }

            this.Data = request.Body?.ToString();
            this.Key = request.Key;
            this.Token = request.Token;
            this.Router = request.Router;
            this.Parameters = request.Parameters;
            this.UserId = request.UserId;
            this.StationId = request.StationId ?? string.Empty;

            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(this.StationId);
        }

        #region Properties

        /// <summary>
        /// A single builder is shared by every call on this instance, so router, total and result
        /// are set on it per call.
        /// </summary>
        ResponseBuilder ResponseBuilder { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        /// <summary>
        /// Raw request body, deserialized into a PurchaseOrderLists by the methods that write
        /// orders; it is null when the request had no body.
        /// </summary>
        public string Data { get; set; }

        public string Key { get; set; }

        public string Token { get; set; }

        public string UserId { get; set; }

        public string Router { get; set; }

        /// <summary>
        /// URL-style query string that GetAll reads for page, perpage and filter.
        /// </summary>
        public string Parameters { get; set; }

        public string Recall { get; set; }

        public string StationId { get; set; }

        public bool IsLogin { get; set; }

        public TcpSession TcpSession { get; set; }

        #endregion

        #region CRUD

        public string GetOne(string id)
        {
            var item = MySqlORM.DB.Select<PurchaseOrderLists>().Where(item => item.Id == id).ToOne();

            if (item != null)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(item);
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"Get Item Failed");
        }

        /// <summary>
        /// Lists order headers, newest Id first, with an optional dynamic filter and optional
        /// paging, and reports the full filtered row count as the total.
        /// </summary>
        public string GetAll()
        {
            DynamicFilterInfo? filter = null;

            var query = HttpUtility.ParseQueryString(this.Parameters ?? string.Empty);

            // A missing or non-numeric page gives 0, which turns paging off and returns every
            // matching row; perpage falls back to 10.
            var page = int.TryParse(query.Get("page"), out var p) ? p : 0;
            var perPage = int.TryParse(query.Get("perpage"), out var pp) ? pp : 10;
            var filterStr = query.Get("filter");
            if (filterStr != null) filter = JsonConvert.DeserializeObject<DynamicFilterInfo>(filterStr);

            var entity = MySqlORM.DB.Select<PurchaseOrderLists>();

            if (filter != null && filter.Filters.Count > 0)
            {
                entity.WhereDynamicFilter(filter);
            }

            // Counting before Page is applied makes the total cover all filtered rows, not just
            // one page; for example page=2&perpage=10 returns rows 11 to 20 while the total may be
            // 57.
            _ = entity.Count(out var total);

            if (page > 0 && perPage > 0)
                entity.Page(page, perPage);

            entity.OrderByDescending(c => c.Id);

            var list = entity.ToList();

            return ResponseBuilder
                .WithRouter(this.Router)
                .WithTotal(total)
                .Success(list);
        }

        /// <summary>
        /// Upserts the header from the body, then upserts each line with the OrderId of the saved
        /// header.
        /// </summary>
        public string Create()
        {
            var response = new PurchaseOrderLists();
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);
            
            // The header must be saved first, because its returned Id is what links each line to
            // the order.
            response = MySqlORM.DB.GetRepository<PurchaseOrderLists>().InsertOrUpdate(order);

            if (order.Items != null && order.Items.Any())
            {
                foreach (var item in order.Items)
                {
                    item.OrderId = response.Id;
                    _ = MySqlORM.DB.GetRepository<PurchaseOrderItems>().InsertOrUpdate(item);
                }
            }

            if (response != null)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(response);
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"Create Failed");
        }

        /// <summary>
        /// Updates the header by primary key, then reconciles the lines: incoming lines are
        /// upserted and any stored line of this order whose Id is not among them is deleted.
        /// </summary>
        public string Update()
        {
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);
            var affrow = MySqlORM.DB.Update<PurchaseOrderLists>().SetSource(order).ExecuteAffrows();

            // Takes a snapshot of the line Ids stored before any upsert, so lines added in this
            // call are never queued for deletion.
            var currItems = MySqlORM.DB.Select<PurchaseOrderItems>().Where(m => m.OrderId == order.Id).ToList(o => o.Id); ;
            var processItems = new List<string>();

            if (order.Items != null && order.Items.Any())
            {
                foreach (var item in order.Items)
                {
                    var it = MySqlORM.DB.GetRepository<PurchaseOrderItems>().InsertOrUpdate(item);

                    processItems.Add(it.Id);
                }
            }

            // Example: stored {a, b, c} and incoming {a, new line saved as d} give processed {a,
            // d}, so b and c are deleted by primary key; an empty Items list deletes every stored
            // line.
            var itemToDelete = currItems.Except(processItems).ToList();
            if (itemToDelete.Any())
                _ = MySqlORM.DB.Delete<PurchaseOrderItems>(itemToDelete).ExecuteAffrows();


            // Return
            if (affrow > 0)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(affrow);
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"Update Failed");
        }

        /// <summary>
        /// Same line reconciliation as Update, but the header is upserted, so an unknown order is
        /// inserted; it returns the saved header, not a row count.
        /// </summary>
        public string UpdateOrCreate()
        {
            var response = new PurchaseOrderLists();
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);

            response = MySqlORM.DB.GetRepository<PurchaseOrderLists>().InsertOrUpdate(order);

            var currItems = MySqlORM.DB.Select<PurchaseOrderItems>().Where(m => m.OrderId == order.Id).ToList(o => o.Id); ;
            var processItems = new List<string>();

            if (order.Items != null && order.Items.Any())
            {
                foreach (var item in order.Items)
                {
                    var it = MySqlORM.DB.GetRepository<PurchaseOrderItems>().InsertOrUpdate(item);

                    processItems.Add(it.Id);
                }
            }

            var itemToDelete = currItems.Except(processItems).ToList();
            if (itemToDelete.Any())
                _ = MySqlORM.DB.Delete<PurchaseOrderItems>(itemToDelete).ExecuteAffrows();

            // Return
            if (response != null)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(response);
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"UpdateOrCreate Failed");
        }

        /// <summary>
        /// Deletes the header and then every line whose OrderId matches; success depends only on
        /// whether a header row was deleted.
        /// </summary>
        public string Remove(string id)
        {
            var affrows = 0;

            affrows = MySqlORM.DB.Delete<PurchaseOrderLists>().Where(item => item.Id == id).ExecuteAffrows();

            _ = MySqlORM.DB.Delete<PurchaseOrderItems>().Where(item => item.OrderId == id).ExecuteAffrows();

            if (affrows > 0)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(id);
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"Remove Failed");
        }

        #endregion

        #region process

        /// <summary>
        /// Builds draft orders, one per supplier, for SKUs that are stocked, active, below
        /// MinQuantity and have a positive MaxQuantity. response stays -1 when no SKU qualifies,
        /// which is reported as a success saying no order was generated, and it becomes 1 once the
        /// transaction body finishes.
        /// </summary>
        public string GenerateOrders()
        {
            var response = -1;
            var suppliers = MySqlORM.DB.Select<InventorySuppliers>().ToList();
            var items = MySqlORM.DB.Select<MenuItemSku>()
                .Where(s => s.IsStock == 1)
                .Where(s => s.SkuStock < s.MinQuantity)
                .Where(s => s.MaxQuantity > 0)
                .Where(s => s.Status == 1)
                .ToList();

            if (items.Any())
            {
                // Snowflake codes seeded with this machine's id supply each order's ReferenceId.
                var generator = new SnowflakeIDGenerator(SharedCache.MachineId);

                response = 0;
                // All headers and lines are written in one transaction, so either every supplier's
                // order is saved or none is.
                MySqlORM.DB.Transaction(() =>
                {
                    var reference = new Random().Next(100,999);

                    foreach (var supplier in suppliers)
                    {
                        // Get mapping data
                        supplier.Items = MySqlORM.DB.Select<MenuItemSupplier>()
                            .Where(i => i.SupplierId == supplier.Id)
                            .ToList();

                        if (supplier.Items == null) continue;

                        var poList = new PurchaseOrderLists();
                        // Status 1 and IsSended 0 mark a fresh draft that has not yet been sent.
                        poList.ReferenceId = generator.GetCode().ToString();
                        poList.SupplierName = supplier.Name;
                        // The whole supplier record, including its just-loaded item mappings, is
                        // stored as a JSON snapshot; the send methods and GenerateFile later read
                        // contact details back out of it.
                        poList.SupplierDetail = SerializeData.Serialize(supplier);
                        poList.OrderDate = DateTime.Now;
                        poList.Operator = this.UserId;
                        poList.Status = 1;
                        poList.IsSended = 0;

                        var poItems = new List<PurchaseOrderItems>();
                        foreach(var item in supplier.Items)
                        {
                            //Find item info
                            var menuItem = items.Where(i => i.ItemId == item.ItemId).FirstOrDefault();

                            if (menuItem == null) continue;

                            // Loads the parent menu item by primary key to get its display name
                            // and UPC.
                            var skus = MySqlORM.DB.Select<MenuItems>(menuItem.ItemId).ToOne();

                            var poItem = new PurchaseOrderItems();
                            poItem.SId = menuItem.Id;
                            poItem.ItemId = menuItem.ItemId;
                            // The line name is the item name joined directly to the SKU name with
                            // no separator.
                            poItem.ItemName = skus.Name + menuItem.SkuName;
                            poItem.Sku = menuItem.SkuCode;
                            poItem.Plu = skus.UPC;
                            poItem.Cost = menuItem.SkuCost;
                            poItem.Price = menuItem.SkuPrice;
                            // Orders enough to refill up to MaxQuantity; for example Max 50 and
                            // stock 8 give 42. If the difference is not positive, the full
                            // MaxQuantity is ordered.
                            poItem.Quantity = menuItem.MaxQuantity - menuItem.SkuStock > 0? menuItem.MaxQuantity - menuItem.SkuStock : menuItem.MaxQuantity;

                            poItems.Add(poItem);
                        }

                        // A header is saved only for a supplier that ended up with at least one
                        // line, so suppliers without low-stock items leave no empty orders.
                        if(poItems.Any())
                        {
                            var order = MySqlORM.DB.GetRepository<PurchaseOrderLists>().InsertOrUpdate(poList);

                            foreach (var item in poItems)
                            {
                                item.OrderId = order.Id;
                                _ = MySqlORM.DB.GetRepository<PurchaseOrderItems>().InsertOrUpdate(item);
                            }
                        }
                    }

                    response = 1;
                });
            }

            // Return
            if (response == 1)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(response);
            }
            else if (response == -1)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success("No Order Generated");
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"UpdateOrCreate Failed");
        }

        /// <summary>
        /// Records the confirmation time and, inside one transaction, adds each line's
        /// ConfirmQuantity to its SKU stock, updates the SKU's price and cost from the line, and
        /// writes a stock log. Lines without a SId are skipped.
        /// </summary>
        public string ConfirmOrder()
        {
            var response = 0;
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);

            var pOrder = MySqlORM.DB.Select<PurchaseOrderLists>()
                .Where(p => p.Id == order.Id)
                .IncludeMany(p => p.Items)
                .ToOne();

            // A cancelled order (Status -1) cannot be confirmed; the exception leaves the database
            // untouched because no write has run yet.
            if (pOrder.Status == -1) throw new Exception("Invalid Order");

            MySqlORM.DB.Transaction(() =>
            {
                _ = MySqlORM.DB.Update<PurchaseOrderLists>(order.Id).Set(m => m.ConfirmDate == DateTime.Now).ExecuteAffrows();

                foreach (var item in pOrder.Items)
                {
                    if (!string.IsNullOrEmpty(item.SId))
                    {
                        // In FreeSql, Set with an additive expression produces SkuStock = SkuStock
                        // + ConfirmQuantity in SQL, so the increment happens in the database
                        // rather than from a value read earlier.
                        _ = MySqlORM.DB.Update<MenuItemSku>(item.SId).Set(m => m.SkuPrice == item.Price).Set(m => m.SkuCost == item.Cost).Set(m => m.SkuStock + item.ConfirmQuantity).ExecuteAffrows();

                        var log = new InventoryStockLogs();
                        log.ItemId = item.ItemId;
                        log.SkuId = item.SId;
                        log.Type = 1;
                        log.Quantity = item.ConfirmQuantity;
                        log.Price = item.Price;
                        log.Cost = item.Cost;
                        log.OperatorId = this.UserId;

                        if (!String.IsNullOrEmpty(item.Unit))
                        {
                            var unit = MySqlORM.DB.Select<MenuItemUnit>().Where(u => u.ItemId == item.ItemId).Where(u => u.Name == item.Unit).ToOne();

                            // When the line names a unit defined for the item, the logged quantity
                            // is multiplied by that unit's Quantity; for example 3 confirmed with
                            // a unit Quantity of 12 logs 36. The SKU stock increment above uses
                            // ConfirmQuantity as it is.
                            if (unit != null) log.Quantity = item.ConfirmQuantity * unit.Quantity;
                        }

                        _ = MySqlORM.DB.GetRepository<InventoryStockLogs>().InsertOrUpdate(log);
                    }
                }

                response = 1;
            });

            // Return
            if (response == 1)
            {
                return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success(response);
            }

            return ResponseBuilder
                   .WithRouter(this.Router)
                   .Error($"UpdateOrCreate Failed");
        }

        /// <summary>
        /// Writes the order as a one-sheet Excel workbook with ClosedXML and returns the relative
        /// path it was saved to. Supplier and shipping details come from the JSON snapshots on the
        /// order, not from the live tables.
        /// </summary>
        string GenerateFile(PurchaseOrderLists pOrder)
        {
            var supplier = SerializeData.DeserializeObject<InventorySuppliers>(pOrder.SupplierDetail);
            var ship = SerializeData.DeserializeObject<InventoryShippingAddress>(pOrder.ShippingDetail);

            var wb = new ClosedXML.Excel.XLWorkbook();

            //Add a Worksheet
            var ws = wb.Worksheets.Add("Purchase Order");

            ws.Column("A").Width = 18;
            ws.Column("B").Width = 25;
            ws.Column("C").Width = 20;
            ws.Column("D").Width = 25;
            ws.Column("E").Width = 25;
            ws.Column("F").Width = 15;

            // Layout: store name in A1, reference and date on row 3, supplier block in columns A
            // and B and shipping block in columns D and E on rows 5 to 12, bold headings on row
            // 15.
            ws.Cell("A1").Value = StoreCache.StoreInformation.Name;
            ws.Cell("A1").Style.Font.Bold = true;
            ws.Cell("A1").Style.Font.FontSize = 22;

            ws.Cell("A3").Value = "Reference No.";
            ws.Cell("B3").Value = pOrder.ReferenceId;

            ws.Cell("D3").Value = "Date";
            ws.Cell("E3").Value = pOrder.CreatedAt;

            ws.Cell("A5").Value = pOrder.SupplierName;
            ws.Cell("D5").Value = pOrder.ShippingName;

            ws.Cell("A6").Value = "Contact Person";
            ws.Cell("B6").Value = supplier.Contact;

            ws.Cell("D6").Value = "Contact Person";
            ws.Cell("E6").Value = ship.Contact;

            ws.Cell("A7").Value = "Street Address";
            ws.Cell("B7").Value = supplier.Street;

            ws.Cell("D7").Value = "Street Address";
            ws.Cell("E7").Value = ship.Street;

            ws.Cell("A8").Value = "City";
            ws.Cell("B8").Value = supplier.City;

            ws.Cell("D8").Value = "City";
            ws.Cell("E8").Value = ship.City;

            ws.Cell("A9").Value = "State";
            ws.Cell("B9").Value = supplier.State;

            ws.Cell("D9").Value = "State";
            ws.Cell("E9").Value = ship.State;

            ws.Cell("A10").Value = "Zip Code";
            ws.Cell("B10").Value = supplier.Zipcode;

            ws.Cell("D10").Value = "Zip Code";
            ws.Cell("E10").Value = ship.Zipcode;

            ws.Cell("A11").Value = "Phone";
            ws.Cell("B11").Value = supplier.Phone;

            ws.Cell("D11").Value = "Phone";
            ws.Cell("E11").Value = ship.Phone;

            ws.Cell("A12").Value = "Email";
            ws.Cell("B12").Value = supplier.Email;

            ws.Cell("D12").Value = "Email";
            ws.Cell("E12").Value = ship.Email;

            ws.Cell("A15").Value = "Item ID";
            ws.Cell("B15").Value = "Item";
            ws.Cell("C15").Value = "Description";
            ws.Cell("D15").Value = "SKU";
            ws.Cell("E15").Value = "Quantity";
            ws.Cell("F15").Value = "Unit";

            ws.Cell("A15").Style.Font.Bold = true;
            ws.Cell("B15").Style.Font.Bold = true;
            ws.Cell("C15").Style.Font.Bold = true;
            ws.Cell("D15").Style.Font.Bold = true;
            ws.Cell("E15").Style.Font.Bold = true;
            ws.Cell("F15").Style.Font.Bold = true;

            // Item rows start just below the heading row 15 and go one per line in the order's
            // item order.
            int row = 16;

            foreach (var item in pOrder.Items)
            {
                ws.Cell("A" + row.ToString()).Value = item.ItemId;
                ws.Cell("B" + row.ToString()).Value = item.ItemName;
                ws.Cell("C" + row.ToString()).Value = item.Description;
                ws.Cell("D" + row.ToString()).Value = item.Sku;
                ws.Cell("E" + row.ToString()).Value = item.Quantity;
                ws.Cell("F" + row.ToString()).Value = item.Unit;

                row++;
            }

            var date = DateTime.Now.ToString("yyyyMMdd");

            // The folder is named after today's date, not the order date, and the file after the
            // ReferenceId, relative to the process working directory; saving the same order again
            // on the same day targets the same file.
            var path = $"Purchase/{date}/{pOrder.ReferenceId}.xlsx";

            wb.SaveAs(path);


            return path;
        }

        /// <summary>
        /// Builds the Excel file and emails it to the supplier as an attachment, then sets IsSended
        /// to 1. The email address comes from the SupplierDetail in the request body, while the
        /// sheet uses the stored order.
        /// </summary>
        public string SendOrder()
        {
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);

            var pOrder = MySqlORM.DB.Select<PurchaseOrderLists>()
                .Where(p => p.Id == order.Id)
                .IncludeMany(p => p.Items)
                .ToOne();



            if (pOrder.Status == -1) throw new Exception("Invalid Order");

            var supplier = SerializeData.DeserializeObject<InventorySuppliers>(order.SupplierDetail);
            var ship = SerializeData.DeserializeObject<InventoryShippingAddress>(pOrder.SupplierDetail);

            var path = GenerateFile(pOrder);

            var email = new EmailUtil();
            // The flag is written only after SmtpForEmail returns, so an exception from sending
            // leaves the order marked as not sent.
            email.SmtpForEmail(supplier.Name, supplier.Email, "Purchase Order", "Purchase Order Detail", path);

            _ = MySqlORM.DB.Update<PurchaseOrderLists>().Where(p=>p.Id == order.Id).Set(p=>p.IsSended == 1).ExecuteAffrows();

            return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success();
        }

        /// <summary>
        /// Same as SendOrder, including writing the Excel file, but sends no email before setting
        /// IsSended to 1.
        /// </summary>
        public string SendSkip()
        {
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);

            var pOrder = MySqlORM.DB.Select<PurchaseOrderLists>()
                .Where(p => p.Id == order.Id)
                .IncludeMany(p => p.Items)
                .ToOne();

            if (pOrder.Status == -1) throw new Exception("Invalid Order");

            var supplier = SerializeData.DeserializeObject<InventorySuppliers>(order.SupplierDetail);
            var ship = SerializeData.DeserializeObject<InventoryShippingAddress>(pOrder.SupplierDetail);

            var path = GenerateFile(pOrder);

            _ = MySqlORM.DB.Update<PurchaseOrderLists>().Where(p => p.Id == order.Id).Set(p => p.IsSended == 1).ExecuteAffrows();

            return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success();
        }

        /// <summary>
        /// Marks the order cancelled with Status -1 and leaves its lines in place; it reports
        /// success whether or not a row matched.
        /// </summary>
        public string Cancel()
        {
            var order = SerializeData.DeserializeObject<PurchaseOrderLists>(this.Data);
            _ = MySqlORM.DB.Update<PurchaseOrderLists>().Where(p => p.Id == order.Id).Set(p => p.Status == -1).ExecuteAffrows();

            return ResponseBuilder
                    .WithRouter(this.Router)
                    .Success();
        }

        #endregion

    }
}
