/*
 * Tests of the server's report endpoints. Each test seeds rows, either through server calls
 * (helpers imported statically from OrderTests, such as SavedOrder, PaidOrder and Item) or
 * straight through MySqlORM repositories, then reads one report through Report and checks its
 * figures. The tests share one database behind ServerFixture, so each filter uses a Unique id, a
 * new station or a backdated day. That keeps other tests' rows out of the results. Tests that save
 * orders through the server run inside Licensed.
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
    // Reports over the test's own rows: each report is filtered by a station, order, item or id only this test uses.
    [Collection("Server")]
    public class ReportTests
    {
        /// <summary>
        /// Prefixes "Reports." to the key, calls the method through ServerFixture and asserts a
        /// zero Code. It returns the whole response so callers can read both Data and Total.
        /// </summary>
        private static JObject Report(string key, string method, string parameters)
        {
            var response = ServerFixture.Call("Reports." + key, method, parameters: parameters);
            // Passing the full response as the message puts the server's reply in the test output
            // when the Code is not zero.
            Assert.True((int)response["Code"] == 0, response.ToString());
            return response;
        }

        /// <summary>
        /// Each order comes to 7.5: Soda at 2 times 3 is 6 under the given item id and SKU S1, and
        /// Chips at 1.5 times 1 is 1.5 under a fresh item id. Callers that reuse one itemId get
        /// their Soda lines grouped together.
        /// </summary>
        private static JObject SavedOrderOf(string station, string itemId) =>
            SavedOrder(station, Item("Soda", 2m, 3, new { ItemId = itemId, SkuCode = "S1" }), Item("Chips", 1.5m, 1, new { ItemId = Unique("item"), SkuCode = "C1" }));

        // The summary's date range holds the two orders and one of two gift-card sales (moved to a day of their own).
        [Fact]
        public void SalesSummaryAndOrderReportAddUpTheDaysOrdersAndGiftCards()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var day = new DateTime(2001, 2, 3, 10, 0, 0);
                var ids = new[] { SavedOrderOf(station, Unique("item")), SavedOrderOf(station, Unique("item")) }.Select(o => (string)o["Order"]["Id"]).ToArray();
                // Moves both orders to a fixed past day so the date range below holds these two
                // orders and leaves out orders saved at run time.
                MySqlORM.DB.Update<OrderLists>().Set(o => o.CreatedAt, day).Where(o => ids.Contains(o.Id)).ExecuteAffrows();
                // Only this first sale's Id is kept because only it is backdated. The second sale
                // keeps its run-time date and falls outside the range.
                string sale = (string)Ok(ServerFixture.Call("GiftCard.CardTransaction", "Create", new { CardNumber = Unique("card"), Sales = 5m, Type = 1, Status = 1 }))["Id"];
                Ok(ServerFixture.Call("GiftCard.CardTransaction", "Create", new { CardNumber = Unique("card"), Sales = 7m, Type = 1, Status = 1 }));
                MySqlORM.DB.Update<GiftCardTransactions>().Set(g => g.CreatedAt, day).Where(g => g.Id == sale).ExecuteAffrows();

                // The range end carries 23:59:59, so rows stamped 10:00 on that day fall inside
                // it.
                var summary = Report("Sales.ReportSummary", "GetSummary", Filter("CreatedAt", "2001-02-03,2001-02-03 23:59:59", "Between"))["Data"];
                // Two orders at 7.5 each give 15. The Total is expected to equal the Subtotal for
                // these orders.
                Assert.Equal(15m, (decimal)summary["Subtotal"]);
                Assert.Equal(15m, (decimal)summary["Total"]);
                // Only the backdated 5 card sale counts, not the 7 one.
                Assert.Equal(5m, (decimal)summary["GiftCardSales"]);

                // This report is filtered by station rather than date, so it finds both orders
                // however they were dated.
                var orders = Report("Sales.ReportOrder", "GetOrders", Filter("StationId", station));
                Assert.Equal(2, (int)orders["Total"]);
            });
        }

        // A day's card sale, a voided card sale and a card refund: the card-type total holds the sale alone.
        [Fact]
        public void DailySummaryTotalsEachCardTypeFromItsConfirmedSales()
        {
            string order = Unique("order");
            var payments = MySqlORM.DB.GetRepository<Transactions>();
            // Counted row: TransType 1, Status 1, 20. Its TenderType 2 and TerminalTenderType 0
            // are what the assertion below expects under Terminal and Credit.
            payments.InsertOrUpdate(new Transactions { OrderId = order, TransType = 1, TenderType = 2, TerminalTenderType = 0, Status = 1, ApproveAmount = 20m });
            // Same kind of row but Status -1. Its 6 must stay out of the total.
            payments.InsertOrUpdate(new Transactions { OrderId = order, TransType = 1, TenderType = 2, TerminalTenderType = 0, Status = -1, ApproveAmount = 6m });
            // TransType 2 with Status 1. Its 5 must stay out of the total too.
            payments.InsertOrUpdate(new Transactions { OrderId = order, TransType = 2, TenderType = 2, TerminalTenderType = 0, Status = 1, ApproveAmount = 5m });
            // The fixed 1999 day keeps these three rows apart from the transactions other tests
            // leave at run time.
            MySqlORM.DB.Update<Transactions>().Set(t => t.CreatedAt, new DateTime(1999, 3, 4, 10, 0, 0)).Where(t => t.OrderId == order).ExecuteAffrows();

            // Data is an object with one property per day. Single fails if the date-only DateRange
            // matched anything other than one day.
            var day = ((JObject)Report("Sales.ReportOrder", "GetOrdersDailySummary", Filter("CreatedAt", "1999-03-04,1999-03-04", "DateRange"))["Data"]).Properties().Single().Value;
            Assert.Equal(20m, (decimal)day["Terminal"]["Credit"]);
        }

        [Fact]
        public void TransactionSummaryCountsTheVoidedOrders()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var saved = SavedOrder(station, Item("Bread", 4m, 1));
                // The void goes through the server so the report sees the state the Void method
                // leaves behind.
                Ok(ServerFixture.Call("Orders.OrderList", "Void", saved, stationId: station));
                var summary = Report("Sales.ReportTransaction", "GetSummary", Filter("Id", (string)saved["Order"]["Id"]))["Data"];
                Assert.Equal(1, (int)summary["VoidOrderCount"]);
                // One Bread at 4 times 1 gives a voided amount of 4.
                Assert.Equal(4m, (decimal)summary["VoidOrderAmount"]);
            });
        }

        [Fact]
        public void ItemsSalesAndRankingGroupTheOrdersItems()
        {
            Licensed(() =>
            {
                string orderId = (string)SavedOrderOf(NewStation(), Unique("item"))["Order"]["Id"];

                var sales = (JArray)Report("Sales.ReportItem", "GetItemsSales", Filter("OrderId", orderId))["Data"];
                // One row each for Soda and Chips.
                Assert.Equal(2, sales.Count);
                Assert.Equal(6m, (decimal)sales.Single(i => (string)i["Name"] == "Soda")["Total"]);

                var ranking = (JArray)Report("Sales.ReportItem", "GetItemsRanking", Filter("OrderId", orderId))["Data"];
                // Soda leads Chips on both quantity (3 against 1) and amount (6 against 1.5), so
                // this order holds whichever the ranking sorts by.
                Assert.Equal(new[] { "Soda", "Chips" }, ranking.Select(i => (string)i["Name"]));
            });
        }

        // One item sold in two SKUs, one of them refunded: the refund stands on its own SKU's row.
        [Fact]
        public void ItemsSalesCountEachRefundOnItsOwnSku()
        {
            Licensed(() =>
            {
                // The inserted SKU row only supplies an Id for the refund's SkuId. The order lines
                // below name their SKUs by code.
                string itemId = Unique("item"), sku = MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(new MenuItemSku { SkuCode = "S2" }).Id;
                // Two lines of one item: S1 is 3 at 2, and S2 is 1 at 2.5.
                string orderId = (string)SavedOrder(NewStation(), Item("Soda", 2m, 3, new { ItemId = itemId, SkuCode = "S1" }), Item("Soda", 2.5m, 1, new { ItemId = itemId, SkuCode = "S2" }))["Order"]["Id"];
                // The refund is written straight to the table against the second SKU's Id for 2.5,
                // the full value of the S2 line.
                MySqlORM.DB.GetRepository<OrderItemRefunds>().InsertOrUpdate(new OrderItemRefunds { OrderId = orderId, ItemId = itemId, SkuId = sku, Name = "Soda", Quantity = 1, Amount = 2.5m, CreatedAt = DateTime.Now });

                var sales = (JArray)Report("Sales.ReportItem", "GetItemsSales", Filter("OrderId", orderId))["Data"];
                // Sorting by SkuCode puts S1 before S2, so the expected refunds read 0 then 2.5.
                Assert.Equal(new[] { 0m, 2.5m }, sales.OrderBy(i => (string)i["SkuCode"]).Select(i => (decimal)i["RefundAmount"]));
            });
        }

        [Fact]
        public void StockByMonthCountsTheItemsSalesOfThisMonth()
        {
            Licensed(() =>
            {
                string itemId = Unique("item");
                // Both orders share one itemId, so their Soda lines fall under the same item.
                SavedOrderOf(NewStation(), itemId);
                SavedOrderOf(NewStation(), itemId);

                // This report takes a plain query string instead of a Filter.
                var month = (JArray)Report("Inventory.ReportInventory", "GetStockByMonth", "itemId=" + itemId)["Data"];
                Assert.Equal(DateTime.Now.Month, (int)month.Single()["Month"]);
                Assert.Equal(2, (int)month.Single()["Count"]);
                // Two Soda lines of 6 each give 12. Both orders are saved now, so a single row for
                // the current month is expected.
                Assert.Equal(12m, (decimal)month.Single()["Amount"]);
            });
        }

        [Fact]
        public void TaxReportsAddUpThePaidOrdersItemTaxes()
        {
            Licensed(() =>
            {
                string station = NewStation();
                // The tax name is Unique, so the report key built from it belongs to this test
                // alone. That is why the daily report below needs no station filter.
                var tax = MySqlORM.DB.GetRepository<SettingTax>().InsertOrUpdate(new SettingTax { Name = Unique("State"), Value = 8m, Status = 1 });
                foreach (var price in new[] { 10m, 5m })
                    PaidOrder(station, Item("Soap", price, 1, new { IsTaxFree = 0, ItemId = Unique("item"), Taxes = new[] { new { TaxId = tax.Id, Value = 8m } } }));
                string key = tax.Id + "-" + tax.Name;
                // The summary is keyed by tax Id and Name joined with a dash. 0.8 plus 0.4 gives
                // 1.2.
                Assert.Equal(1.2m, (decimal)Report("Sales.ReportTax", "GetTaxSummary", Filter("StationId", station))["Data"][key]["Tax"]);

                string today = DateTime.Today.ToString("yyyy-MM-dd");
                var daily = (JObject)Report("Sales.ReportTax", "GetTaxDailySummary", Filter("CreatedAt", today + "," + today + " 23:59:59", "Between"))["Data"][key];
                // The daily data under the key is summed across all of its day entries, so the
                // check does not depend on how the days are keyed.
                Assert.Equal(1.2m, daily.Properties().Sum(d => (decimal)d.Value["Tax"]));
            });
        }

        [Fact]
        public void InventorySummaryValuesTheStockAtCostAndPrice()
        {
            string itemId = Unique("item");
            // Worth 1.5 times 4, which is 6 at cost, and 3 times 4, which is 12 at price.
            MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(new MenuItemSku { ItemId = itemId, SkuCost = 1.5m, SkuPrice = 3m, SkuStock = 4, Status = 1 });
            // Worth 2 times 1, which is 2 at cost, and 5 times 1, which is 5 at price. The totals
            // are 8 and 17 over 5 units.
            MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(new MenuItemSku { ItemId = itemId, SkuCost = 2m, SkuPrice = 5m, SkuStock = 1, Status = 1 });

            var summary = Report("Inventory.ReportInventory", "GetInventorySummary", Filter("ItemId", itemId))["Data"];
            Assert.Equal(8m, (decimal)summary["Total"]);
            Assert.Equal(17m, (decimal)summary["Price"]);
            Assert.Equal(5m, (decimal)summary["Quantity"]);
        }

        [Fact]
        public void TimesheetReportListsTheUsersClockInsInOrder()
        {
            string user = Unique("user");
            var timesheets = MySqlORM.DB.GetRepository<BoardTimesheets>();
            timesheets.InsertOrUpdate(new BoardTimesheets { UserId = user, OperatorName = "late", ClockIn = DateTime.Now, Status = 1 });
            // This row is inserted second but clocks in eight hours earlier. It coming first shows
            // the order follows ClockIn, not insertion.
            timesheets.InsertOrUpdate(new BoardTimesheets { UserId = user, OperatorName = "early", ClockIn = DateTime.Now.AddHours(-8), Status = 1 });

            var report = Report("Board.Timesheet", "GetTimesheets", Filter("UserId", user));
            Assert.Equal(2, (int)report["Total"]);
            Assert.Equal("early", (string)report["Data"][0]["OperatorName"]);
        }
            [Fact]
        public void ShiftReportTotalsTheShiftsConfirmedOrderPayments()
        {
            string station = NewStation();
            // The shift is tied to the new station, which is the key the report is filtered by.
            var shift = MySqlORM.DB.GetRepository<BoardShiftLists>().InsertOrUpdate(new BoardShiftLists { StationId = station, StartDatetime = DateTime.Now });
            var payments = MySqlORM.DB.GetRepository<Transactions>();
            payments.InsertOrUpdate(new Transactions { ShiftId = shift.Id, OrderId = Unique("order"), TransType = 1, Status = 1, ApproveAmount = 20m });
            payments.InsertOrUpdate(new Transactions { ShiftId = shift.Id, OrderId = Unique("order"), TransType = 1, Status = 1, ApproveAmount = 5m });
            // Status -1, so this 100 must not count.
            payments.InsertOrUpdate(new Transactions { ShiftId = shift.Id, OrderId = Unique("order"), TransType = 1, Status = -1, ApproveAmount = 100m });
            // TransType 2, so this 7 must not count. Only 20 plus 5 make up the 25 below.
            payments.InsertOrUpdate(new Transactions { ShiftId = shift.Id, OrderId = Unique("order"), TransType = 2, Status = 1, ApproveAmount = 7m });

            var report = Report("Board.ReportShift", "GetShift", Filter("StationId", station));
            Assert.Equal(25m, (decimal)report["Data"].Single()["TotalSales"]);
        }

        [Fact]
        public void GiftCardReportListsTheCardsTransactions()
        {
            string card = Unique("card");
            // Inserted straight to the table with a Unique card number, so the report returns this
            // one row.
            MySqlORM.DB.GetRepository<GiftCardTransactions>().InsertOrUpdate(new GiftCardTransactions { CardNumber = card, Transaction = 25m, Balance = 25m, Status = 1 });
            var report = Report("GiftCard.ReportGiftCard", "GetTransactions", Filter("CardNumber", card));
            Assert.Equal(1, (int)report["Total"]);
            Assert.Equal(25m, (decimal)report["Data"][0]["Balance"]);
        }

        [Fact]
        public void CashDrawerReportListsTheDrawerOpenings()
        {
            string user = Unique("user");
            // The drawer log is found through its Unique user id. TransactionId is the value read
            // back.
            MySqlORM.DB.GetRepository<DeviceCashDrawerLogs>().InsertOrUpdate(new DeviceCashDrawerLogs { UserId = user, TransactionId = "t1" });
            var report = Report("Devices.ReportCashDrawer", "GetCashDrawerTransactions", Filter("UserId", user));
            Assert.Equal("t1", (string)report["Data"].Single()["TransactionId"]);
        }

        [Fact]
        public void PointLogReportListsTheCustomersPoints()
        {
            string customer = Unique("customer");
            // A single log for a Unique customer, so Single holds and Point reads back as 12.
            MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(new LoyaltyPointsLogs { CustomerId = customer, Point = 12m, Status = 1 });
            var report = Report("Loyalty.PointLog", "GetAll", Filter("CustomerId", customer));
            Assert.Equal(12m, (decimal)report["Data"].Single()["Point"]);
        }
    }
}
