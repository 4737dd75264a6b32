/*
 * Exercises the Orders.OrderList jobs that edit an open order held in Redis, and the Reports jobs
 * that total saved orders, shifts, payments and lottery rows. Open-order jobs are addressed by the
 * order's RedisId, and each step is checked on the order the job returns. Setup uses the helpers
 * imported from OrderTests. Rows the reports need are inserted directly through the repositories,
 * each scoped by a new station, id or unique name so older rows in the shared database stay out of
 * the totals.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using Xunit;
using static Server.Tests.OrderTests;

namespace Server.Tests
{
    // The order jobs that change the order kept in Redis (by its RedisId), and those that read saved orders.
    [Collection("Server")]
    public class OrderMoreTests
    {
        /// <summary>
        /// The station goes out as the stationId argument, and parameters as the query.
        /// </summary>
        private static JObject Job(string method, object body, string station = null, string parameters = null) =>
            ServerFixture.Call("Orders.OrderList", method, body, parameters, stationId: station);

        /// <summary>
        /// Only RedisId is taken from order, so repeated calls build on the same order in Redis.
        /// Items holds just the one changed line.
        /// </summary>
        private static JObject Line(JObject order, object change) =>
            JObject.FromObject(new { RedisId = (string)order["RedisId"], Order = new { Items = new[] { change } } });

        // A menu item with one sku of the given barcode and price, in a category.
        private static (string item, string sku) MenuSku(string barcode, decimal price, string brand = null)
        {
            // The item is discountable and its SKU holds 10 units. BrandId stays null unless a
            // brand is passed.
            var item = MySqlORM.DB.GetRepository<MenuItems>().InsertOrUpdate(new MenuItems { Name = Unique("Juice"), IsDiscountable = 1, Status = 1, BrandId = brand });
            var sku = MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(new MenuItemSku { ItemId = item.Id, Barcode = barcode, SkuPrice = price, SkuCost = 1m, SkuStock = 10, Status = 1 });
            var category = MySqlORM.DB.GetRepository<MenuCategories>().InsertOrUpdate(new MenuCategories { Name = Unique("Drinks"), DepartmentId = "", Status = 1 });
            // The category link matters: an item without one is refused as an exchange item.
            MySqlORM.DB.GetRepository<MenuCategoriesToItems>().InsertOrUpdate(new MenuCategoriesToItems { ItemId = item.Id, CategoryId = category.Id, DepartmentId = "" });
            return (item.Id, sku.Id);
        }

        [Fact]
        public void QuickAddOrderSavesASyncedOrderOnlyOnce()
        {
            Licensed(() =>
            {
                string station = NewStation();
                // A synced order arrives with its own Id, station and totals. Two Sodas at 2.5
                // make the 5 checked below.
                var body = new { Order = new { Id = Unique("remote"), StationId = station, Subtotal = 5m, Total = 5m, Notes = "synced", Items = new[] { Item("Soda", 2.5m, 2) } } };
                Assert.Equal(0, (int)Job("QuickAddOrder", body)["Code"]);
                // The same body sent twice still leaves one row for the station, so an order
                // already saved under that Id is not added again.
                Assert.Equal(0, (int)Job("QuickAddOrder", body)["Code"]);

                var rows = MySqlORM.DB.Select<OrderLists>().Where(o => o.StationId == station).ToList();
                var row = Assert.Single(rows);
                Assert.Equal(5m, row.Total);
                Assert.Equal("synced", row.Notes);
                // The saved row's RedisKey names an order that exists in Redis, and the line keeps
                // the price it was sent with.
                Assert.True(CSRedisORM.DB.Exists(row.RedisKey));
                Assert.Equal(2.5m, MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == row.Id).ToOne().Price);
            });
        }

        [Fact]
        public void ReOrderCopiesTheOrderUnderANewKeyAtAKnownStation()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var order = AddItems(NewOrder(station), Item("Milk", 3m, 2));
                // ReOrder stores a copy under a new RedisId with the same total, 2 × 3 = 6.
                var copy = Ok(Job("ReOrder", order));
                Assert.NotEqual((string)order["RedisId"], (string)copy["RedisId"]);
                Assert.Equal(6m, (decimal)copy["Order"]["Total"]);
                Assert.True(CSRedisORM.DB.Exists((string)copy["RedisId"]));

                // The same order pointed at an unknown station is refused with Station Not Found.
                order["Order"]["StationId"] = "no-such-station";
                Assert.Equal("Station Not Found", (string)Job("ReOrder", order)["Message"]);
            });
        }

        [Fact]
        public void ClearOrderTakesTheOrderOffTheLane()
        {
            Licensed(() =>
            {
                var order = AddItems(NewOrder(NewStation()), Item("Tea", 1m, 1));
                string key = (string)order["RedisId"];
                Assert.Equal(0, (int)Job("ClearOrder", order)["Code"]);
                // Clearing moves the order from the main Redis database to DB_HOLD under the same
                // key.
                Assert.False(CSRedisORM.DB.Exists(key));
                Assert.True(CSRedisORM.DB_HOLD.Exists(key));
                // A second clear finds nothing to move and answers Data 0.
                Assert.Equal(0, (int)Job("ClearOrder", order)["Data"]);
            });
        }

        [Fact]
        public void ItemPriceWeightAndUnitAreChangedAndAZeroQuantityRemovesTheLine()
        {
            Licensed(() =>
            {
                var order = AddItems(NewOrder(NewStation()), Item("Apples", 2m, 1), Item("Pears", 1m, 1));
                string apples = (string)order["Order"]["Items"].Single(i => (string)i["Name"] == "Apples")["RedisKey"];
                string pears = (string)order["Order"]["Items"].Single(i => (string)i["Name"] == "Pears")["RedisKey"];

                // Apples become 2 at 4, a line of 8, and Pears stay at 1, so the total is 9.
                var priced = Ok(Job("ChangeItemPrice", Line(order, new { RedisKey = apples, Price = 4m, Quantity = 2, Total = 8m })));
                Assert.Equal(9m, (decimal)priced["Order"]["Total"]);

                var weighed = Ok(Job("ChangeItemWeight", Line(order, new { RedisKey = apples, Price = 4m, Quantity = 1, Weight = 1.5m, WeightUnit = "lb", Total = 6m })));
                var line = weighed["Order"]["Items"].Single(i => (string)i["RedisKey"] == apples);
                Assert.Equal(1.5m, (decimal)line["Weight"]);
                Assert.Equal("lb", (string)line["WeightUnit"]);

                // A case unit of 12 priced at 10. Switching Pears to it sets that line's price to
                // 10.
                var unit = MySqlORM.DB.GetRepository<MenuItemUnit>().InsertOrUpdate(new MenuItemUnit { Name = "case", Quantity = 12, Price = 10m });
                var boxed = Ok(Job("ChangeItemUnit", Line(order, new { RedisKey = pears, UnitId = unit.Id })));
                Assert.Equal(10m, (decimal)boxed["Order"]["Items"].Single(i => (string)i["RedisKey"] == pears)["Price"]);

                // Quantity 0 sent through ChangeItemPrice removes the Pears line, leaving only
                // Apples.
                var removed = Ok(Job("ChangeItemPrice", Line(order, new { RedisKey = pears, Quantity = 0 })));
                Assert.Equal(apples, (string)((JArray)removed["Order"]["Items"]).Single()["RedisKey"]);
            });
        }

        [Fact]
        public void ItemsAreAddedByBarcodeAndBySkuIdAtTheSkusPrice()
        {
            Licensed(() =>
            {
                // Spaces are stripped from the unique value before it is used as a barcode.
                string barcode = Unique("0").Replace(" ", "");
                var (_, skuId) = MenuSku(barcode, 3.5m);
                var order = NewOrder(NewStation());

                // Scanning adds one unit at the SKU's price, 3.5, and the line carries the SKU id.
                var scanned = Ok(Job("AddItemByBarcode", Line(order, new { Barcode = barcode, ItemType = 0 })));
                Assert.Equal(3.5m, (decimal)scanned["Order"]["Total"]);
                Assert.Equal(skuId, (string)scanned["Order"]["Items"].Single()["SkuId"]);

                // Adding the same SKU by id adds another 3.5, making 7.
                var picked = Ok(Job("AddItemBySkuId", Line(order, new { SkuId = skuId, ItemType = 0 })));
                Assert.Equal(7m, (decimal)picked["Order"]["Total"]);

                // An unknown barcode leaves the total at 7.
                var unknown = Ok(Job("AddItemByBarcode", Line(order, new { Barcode = "no-such-barcode", ItemType = 0 })));
                Assert.Equal(7m, (decimal)unknown["Order"]["Total"]);
            });
        }

        [Fact]
        public void ExchangeItemIsAddedByBarcodeOnlyForAnItemInACategory()
        {
            Licensed(() =>
            {
                string barcode = Unique("1").Replace(" ", "");
                var (_, skuId) = MenuSku(barcode, 4m);
                var order = NewOrder(NewStation());
                // Exchange items travel under Order.ExchangeItems instead of Items. This body is
                // reused below with only the barcode changed.
                var body = JObject.FromObject(new { RedisId = (string)order["RedisId"], Order = new { ExchangeItems = new[] { new { Barcode = barcode, ItemType = 0, Quantity = 1 } } } });

                var exchanged = Ok(Job("AddExchangeItemByBarcode", body));
                Assert.Equal(skuId, (string)exchanged["Order"]["ExchangeItems"].Single()["SkuId"]);

                string loose = Unique("2").Replace(" ", "");
                // This item has a SKU but no category link, and the job refuses it with Category
                // Not Match.
                var item = MySqlORM.DB.GetRepository<MenuItems>().InsertOrUpdate(new MenuItems { Name = Unique("Loose"), Status = 1 });
                MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(new MenuItemSku { ItemId = item.Id, Barcode = loose, SkuPrice = 1m, Status = 1 });
                body["Order"]["ExchangeItems"][0]["Barcode"] = loose;
                Assert.Equal("Category Not Match", (string)Job("AddExchangeItemByBarcode", body)["Message"]);
            });
        }

        [Fact]
        // A valid coupon recalculates the cart each time it is added (the promotion and coupon steps share one Redis key).
        public void CouponIsCheckedByCodeAndDates()
        {
            Licensed(() =>
            {
                string barcode = Unique("0").Replace(" ", "");
                MenuSku(barcode, 5m);
                // One item at 5 gives a total of 5 before any coupon.
                var order = Ok(Job("AddItemByBarcode", Line(NewOrder(NewStation()), new { Barcode = barcode, ItemType = 0 })));
                var coupons = MySqlORM.DB.GetRepository<CouponLists>();
                string early = Unique("NEW").Replace(" ", ""), expired = Unique("OLD").Replace(" ", ""), valid = Unique("NOW").Replace(" ", "");
                // Three coupons: one starting tomorrow, one that expired yesterday, and one with
                // no dates.
                coupons.InsertOrUpdate(new CouponLists { Code = early, Status = 1, Title = "new", StartDate = DateTime.Now.AddDays(1) });
                coupons.InsertOrUpdate(new CouponLists { Code = expired, Status = 1, Title = "old", ExpiredDate = DateTime.Now.AddDays(-1) });
                coupons.InsertOrUpdate(new CouponLists { Code = valid, Status = 1, Title = "now" });
                JObject With(string code) => JObject.FromObject(new { RedisId = (string)order["RedisId"], Order = new { CouponCode = code } });

                // A coupon not yet started gets Invalid Coupon, the same answer as an unknown
                // code. An expired one gets Coupon Expired.
                Assert.Equal("Invalid Coupon", (string)Job("AddCoupon", With(early.ToLower()))["Message"]);
                Assert.Equal("Coupon Expired", (string)Job("AddCoupon", With(expired))["Message"]);
                Assert.Equal("Invalid Coupon", (string)Job("AddCoupon", With("NO-SUCH"))["Message"]);
                // The undated code is sent in lower case and still accepted. Adding it 50 times
                // keeps the total at 5 each time.
                for (int i = 0; i < 50; i++)
                    Assert.Equal(5m, (decimal)Ok(Job("AddCoupon", With(valid.ToLower())))["Order"]["Total"]);
            });
        }

        [Fact]
        public void EditItemChangesTheQuantityAndDropsAZeroLine()
        {
            Licensed(() =>
            {
                var order = AddItems(NewOrder(NewStation()), Item("Eggs", 2m, 1), Item("Salt", 1m, 1));
                string eggs = (string)order["Order"]["Items"].Single(i => (string)i["Name"] == "Eggs")["RedisKey"];
                string salt = (string)order["Order"]["Items"].Single(i => (string)i["Name"] == "Salt")["RedisKey"];

                // Eggs go to 3 at 2, a line of 6, and with Salt's 1 the total is 7.
                Assert.Equal(7m, (decimal)Ok(Job("EditItem", Line(order, new { RedisKey = eggs, Price = 2m, Quantity = 3 })))["Order"]["Total"]);
                // Quantity 0 drops the Salt line, leaving only Eggs.
                var edited = Ok(Job("EditItem", Line(order, new { RedisKey = salt, Quantity = 0 })));
                Assert.Equal(eggs, (string)((JArray)edited["Order"]["Items"]).Single()["RedisKey"]);
            });
        }

        [Fact]
        public void NotesCustomerAndHouseAccountAreBoundToTheOrder()
        {
            Licensed(() =>
            {
                var order = AddItems(NewOrder(NewStation()), Item("Rice", 2m, 1));
                string key = (string)order["RedisId"];
                var customer = MySqlORM.DB.GetRepository<LoyaltyCustomers>().InsertOrUpdate(new LoyaltyCustomers { Name = "Ann", MemberId = Unique("m"), Status = 1 });

                Assert.Equal("no bag", (string)Ok(Job("BindNotes", new { RedisId = key, Order = new { Notes = "no bag" } }))["Order"]["Notes"]);
                // Binding fills CustomerName from the customer row and keeps the notes set just
                // before.
                var bound = Ok(Job("BindCustomer", new { RedisId = key, Order = new { CustomerId = customer.Id } }));
                Assert.Equal("Ann", (string)bound["Order"]["CustomerName"]);
                Assert.Equal("no bag", (string)bound["Order"]["Notes"]);
                // An empty CustomerId unbinds the customer and clears the name.
                Assert.Null((string)Ok(Job("BindCustomer", new { RedisId = key, Order = new { CustomerId = "" } }))["Order"]["CustomerName"]);

                var house = Ok(Job("SetHouseAccount", new { RedisId = key, Order = new { HouseAccount = "H-7" } }));
                Assert.Equal("H-7", (string)house["Order"]["HouseAccount"]);
                // The house account is written into the order JSON stored under the Redis key.
                Assert.Contains("H-7", CSRedisORM.DB.Get(key));
            });
        }

        [Fact]
        public void OrdersAreFoundByTheirConfirmedTransactions()
        {
            Licensed(() =>
            {
                string paid = (string)SavedOrder(NewStation(), Item("Fish", 9m, 1))["Order"]["Id"];
                string declined = (string)SavedOrder(NewStation(), Item("Fish", 9m, 1))["Order"]["Id"];
                string card = Unique("card");
                var payments = MySqlORM.DB.GetRepository<Transactions>();
                // Both payments share one card, but only Status 1 counts as confirmed. The search
                // by card therefore returns just the paid order.
                payments.InsertOrUpdate(new Transactions { OrderId = paid, TransType = 1, Status = 1, ApproveAmount = 9m, Card = card });
                payments.InsertOrUpdate(new Transactions { OrderId = declined, TransType = 1, Status = -1, ApproveAmount = 9m, Card = card });

                var found = Job("SearchOrderByTransaction", null, parameters: Filter("Card", card));
                Assert.Equal(paid, (string)((JArray)found["Data"]).Single()["Id"]);
            });
        }

        [Fact]
        public void RefundedItemsAreListedByOrder()
        {
            string order = Unique("order");
            // The refund row is inserted directly and listed through the OrderId filter. 2 × 1.5
            // gives the Amount of 3.
            MySqlORM.DB.GetRepository<OrderItemRefunds>().InsertOrUpdate(new OrderItemRefunds { OrderId = order, Name = "Soda", Quantity = 2, Price = 1.5m, Amount = 3m, CreatedAt = DateTime.Now });
            var refunds = (JArray)Job("GetRefund", null, parameters: Filter("OrderId", order))["Data"];
            Assert.Equal(3m, (decimal)refunds.Single()["Amount"]);
        }

        [Fact]
        public void PointsAreCollectedOnlyFromAPaidOrderNotYetCollected()
        {
            Licensed(() =>
            {
                string id = (string)SavedOrder(NewStation(), Item("Wine", 20m, 1))["Order"]["Id"];
                var body = new { Order = new { Id = id, CustomerId = Unique("customer") } };
                // With the saved row's Status set to 0, the job answers Order Is Collected. A body
                // with no order Id answers Order Not Found.
                MySqlORM.DB.Update<OrderLists>(id).Set(o => o.Status == 0).ExecuteAffrows();
                Assert.Equal("Order Is Collected", (string)Job("CollectPoint", body)["Message"]);
                Assert.Equal("Order Not Found", (string)Job("CollectPoint", new { Order = new { CustomerId = "x" } })["Message"]);
            });
        }

        // Reports over the test's own rows.
        private static JObject Report(string key, string method, string parameters)
        {
            var response = ServerFixture.Call("Reports." + key, method, parameters: parameters);
            // The whole response is the failure message, so a failing report shows its Message and
            // Data.
            Assert.True((int)response["Code"] == 0, response.ToString());
            return response;
        }

        [Fact]
        public void CategoryAndDepartmentReportsSumTheOrdersItemsByCategory()
        {
            Licensed(() =>
            {
                var department = MySqlORM.DB.GetRepository<StoreDepartments>().InsertOrUpdate(new StoreDepartments { Name = Unique("Dept"), Status = 1 });
                var category = MySqlORM.DB.GetRepository<MenuCategories>().InsertOrUpdate(new MenuCategories { Name = Unique("Cat"), DepartmentId = department.Id, Status = 1 });
                // Soda and Chips are placed in the new category and department, and Gum is not.
                var placed = new { CategoryId = category.Id, DepartmentId = department.Id };
                string id = (string)SavedOrder(NewStation(), Item("Soda", 2m, 3, placed), Item("Chips", 1.5m, 1, placed), Item("Gum", 1m, 1))["Order"]["Id"];

                var categories = Report("Sales.ReportCategory", "GetCategorySummaryByOrder", Filter("Id", id))["Data"];
                // Entries are keyed by id-name. The category sums 3 × 2 + 1 × 1.5 = 7.5 over 3 + 1
                // = 4 units, and Gum is left out.
                Assert.Equal(7.5m, (decimal)categories[category.Id + "-" + category.Name]["Total"]);
                Assert.Equal(4m, (decimal)categories[category.Id + "-" + category.Name]["Quantity"]);

                var departments = Report("Sales.ReportDepartment", "GetDepartmentSummaryByOrder", Filter("Id", id))["Data"];
                // The department report nests the same category total under the department's
                // id-name key.
                Assert.Equal(7.5m, (decimal)departments[department.Id + "-" + department.Name][category.Id + "-" + category.Name]["Total"]);
            });
        }

        [Fact]
        public void LoyaltyReportsListTheCustomerAndTheRedeemsWithTheirCustomer()
        {
            string member = Unique("member");
            var customer = MySqlORM.DB.GetRepository<LoyaltyCustomers>().InsertOrUpdate(new LoyaltyCustomers { Name = "Zoe", MemberId = member, Status = 1 });
            MySqlORM.DB.GetRepository<LoyaltyRedeemLogs>().InsertOrUpdate(new LoyaltyRedeemLogs { CustomerId = customer.Id, Point = 50m, Status = 1 });

            var customers = Report("Loyalty.Customer", "GetAll", Filter("MemberId", member));
            Assert.Equal(1, (int)customers["Total"]);
            Assert.Equal("Zoe", (string)customers["Data"][0]["Name"]);

            var redeems = Report("Loyalty.RedeemLog", "GetAll", Filter("CustomerId", customer.Id));
            // Redeem rows come with their customer attached, so the name is read from Customer.
            Assert.Equal(50m, (decimal)redeems["Data"].Single()["Point"]);
            Assert.Equal("Zoe", (string)redeems["Data"].Single()["Customer"]["Name"]);
        }

        [Fact]
        public void TerminalReportListsTheTerminalsBatchesWithTheTerminal()
        {
            var terminal = MySqlORM.DB.GetRepository<DeviceTerminals>().InsertOrUpdate(new DeviceTerminals { Name = Unique("PAX"), Status = 1 });
            MySqlORM.DB.GetRepository<OrderBatches>().InsertOrUpdate(new OrderBatches { TerminalId = terminal.Id, Amount = 120m });
            var batches = Report("Terminals.ReportTerminal", "GetBatches", Filter("TerminalId", terminal.Id))["Data"];
            Assert.Equal(120m, (decimal)batches.Single()["Amount"]);
            // Each batch comes with its terminal, here the one just inserted.
            Assert.Equal(terminal.Name, (string)batches.Single()["Terminal"]["Name"]);
        }

        [Fact]
        public void DaySummaryTotalsTheShiftsOfEachStationAndOperator()
        {
            string station = NewStation();
            var user = MySqlORM.DB.GetRepository<Users>().InsertOrUpdate(new Users { Name = Unique("Cashier"), Status = 1, CreatedAt = DateTime.Now });
            var shifts = MySqlORM.DB.GetRepository<BoardShiftLists>();
            // Two shifts for one station and one operator: safe drop 10 + 0, items 3 + 1, sales 30
            // + 12.
            shifts.InsertOrUpdate(new BoardShiftLists { StationId = station, OperatorId = user.Id, SalesTotal = 30m, ItemsQuantity = 3, SafeDrop = 10m, CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now });
            shifts.InsertOrUpdate(new BoardShiftLists { StationId = station, OperatorId = user.Id, SalesTotal = 12m, ItemsQuantity = 1, CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now });

            var rows = (JArray)Report("Sales.ReportSummary", "GetDaySummary", Filter("StationId", station))["Data"];
            // Rows are positional arrays: index 1 is the operator name, 2 the safe drop, 3 the
            // items and 4 the sales. Rows for that name with zero sales are skipped, which leaves
            // 10, 4 and 42.
            var row = rows.Single(r => (string)r[1] == user.Name && (decimal)r[4] != 0);
            Assert.Equal(new[] { 10m, 4m, 42m }, new[] { (decimal)row[2], (decimal)row[3], (decimal)row[4] });
        }

        // The summary takes a date range, which gift-card transactions share: the orders are moved to a day of their own.
        [Fact]
        public void HourlySummaryPutsTheDaysOrdersInTheirHour()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var ids = new[] { SavedOrder(station, Item("Soda", 2m, 3)), SavedOrder(station, Item("Chips", 1.5m, 2)) }.Select(o => (string)o["Order"]["Id"]).ToArray();
                // Both orders are moved to a fixed past day at 10:00, so the range below holds
                // nothing else.
                MySqlORM.DB.Update<OrderLists>().Set(o => o.CreatedAt, new DateTime(2001, 2, 4, 10, 0, 0)).Where(o => ids.Contains(o.Id)).ExecuteAffrows();

                // The Between filter takes both ends as one comma-separated value, from midnight
                // to 23:59:59 of that day.
                var hours = (JObject)Report("Sales.ReportSummary", "GetHourlySummary", Filter("CreatedAt", "2001-02-04,2001-02-04 23:59:59", "Between"))["Data"];
                Assert.Equal(24, hours.Count);
                // All 24 hour buckets come back. The only non-zero one holds 3 × 2 + 2 × 1.5 = 9
                // from 3 + 2 = 5 units.
                var hour = hours.Properties().Single(h => (decimal)h.Value["Total"] != 0).Value;
                Assert.Equal(9m, (decimal)hour["Total"]);
                Assert.Equal(5, (int)hour["Quantity"]);
            });
        }

        [Fact]
        public void TaxFreeIsWrittenToTheSavedOrder()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var saved = SavedOrder(station, Item("Beer", 5m, 1));
                string id = (string)saved["Order"]["Id"];
                // GetOne on the saved id returns the order with a RedisId, which SetTaxFree needs.
                var order = Ok(Job("GetOne", id));
                Ok(Job("SetTaxFree", new { RedisId = (string)order["RedisId"], Order = new { IsTaxFree = 1 } }));
                // The flag must land on the saved database row.
                Assert.Equal(1, (int)MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == id).ToOne().IsTaxFree);
            });
        }

        [Fact]
        public void BrandAndSupplierReportsSumTheSoldItemsOfTheirBrandAndSupplier()
        {
            Licensed(() =>
            {
                var brand = MySqlORM.DB.GetRepository<SettingBrand>().InsertOrUpdate(new SettingBrand { Name = Unique("Brand") });
                string barcode = Unique("0").Replace(" ", "");
                // MenuSku creates the branded item at 6. The item row is read back for its name,
                // which the report keys use.
                var item = MySqlORM.DB.Select<MenuItems>().Where(i => i.Id == MenuSku(barcode, 6m, brand.Id).item).ToOne();
                var supplier = MySqlORM.DB.GetRepository<InventorySuppliers>().InsertOrUpdate(new InventorySuppliers { Name = Unique("Supplier"), CreatedAt = DateTime.Now });
                MySqlORM.DB.GetRepository<MenuItemSupplier>().InsertOrUpdate(new MenuItemSupplier { ItemId = item.Id, SupplierId = supplier.Id });
                string station = NewStation();
                // The order holds the scanned branded item at 6 and Gum at 2, a total of 8.
                var order = AddItems(Ok(Job("AddItemByBarcode", Line(NewOrder(station), new { Barcode = barcode, ItemType = 0 }))), Item("Gum", 2m, 1));
                string id = (string)Ok(Job("SaveOrder", order, station))["Order"]["Id"];

                var brands = Report("Inventory.ReportBrand", "GetBrandSummary", Filter("OrderId", id))["Data"];
                // Brand totals are nested brand id-name, then item id-name. Only the branded
                // item's 6 counts.
                Assert.Equal(6m, (decimal)brands[brand.Id + "-" + brand.Name][item.Id + "-" + item.Name]["Total"]);

                var suppliers = Report("Inventory.ReportSupplier", "GetSupplierSummary", Filter("OrderId", id))["Data"];
                Assert.Equal(6m, (decimal)suppliers[supplier.Id + "-" + supplier.Name]["Total"]);
                // Percentage is the supplier's share of the order's sales: 6 / 8 = 75.
                Assert.Equal(75m, (decimal)suppliers[supplier.Id + "-" + supplier.Name]["Percentage"]);
                var supplied = Report("Inventory.ReportSupplier", "GetSupplierItems", Filter("OrderId", id))["Data"];
                Assert.Equal(item.Id, (string)supplied[supplier.Id + "-" + supplier.Name].Single()["Id"]);
            });
        }

        [Fact]
        public void TransactionReportTotalsTheOrdersConfirmedPaymentsByTender()
        {
            Licensed(() =>
            {
                string station = NewStation();
                string id = (string)SavedOrder(station, Item("Fish", 30m, 1))["Order"]["Id"];
                var payments = MySqlORM.DB.GetRepository<Transactions>();
                // Confirmed payments are totalled by tender, so the declined 99 with Status -1 is
                // left out.
                payments.InsertOrUpdate(new Transactions { OrderId = id, TransType = 1, TenderType = 1, Status = 1, ApproveAmount = 10m });
                payments.InsertOrUpdate(new Transactions { OrderId = id, TransType = 1, TenderType = 2, Status = 1, ApproveAmount = 20m });
                payments.InsertOrUpdate(new Transactions { OrderId = id, TransType = 1, TenderType = 2, Status = -1, ApproveAmount = 99m });

                var tenders = Report("Sales.ReportTransaction", "GetTransactions", Filter("StationId", station))["Data"];
                // TenderType 1 is reported under CASH and 2 under CREDIT CARD.
                Assert.Equal(10m, (decimal)tenders["CASH"]["total"]);
                Assert.Equal(20m, (decimal)tenders["CREDIT CARD"]["total"]);
            });
        }

        [Fact]
        public void LotterySummarySplitsTheStationsLotteryInAndOut()
        {
            string station = NewStation();
            var lottery = MySqlORM.DB.GetRepository<LotteryTransactions>();
            // TransactionType 1 is summed as LotteryIn and 2 as LotteryOut. Total counts the
            // station's 2 rows.
            lottery.InsertOrUpdate(new LotteryTransactions { StationId = station, TransactionType = 1, Total = 25m, Status = 1, CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now });
            lottery.InsertOrUpdate(new LotteryTransactions { StationId = station, TransactionType = 2, Total = 8m, Status = 1, CreatedAt = DateTime.Now, UpdatedAt = DateTime.Now });

            var summary = Report("Lottery.ReportSales", "GetLotterySummary", Filter("StationId", station));
            Assert.Equal(2, (int)summary["Total"]);
            Assert.Equal(25m, (decimal)summary["Data"]["LotteryIn"]);
            Assert.Equal(8m, (decimal)summary["Data"]["LotteryOut"]);
        }
    }
}
