/*
 * Integration tests for the order jobs, together with the helpers the other order and printing
 * test classes share. Most calls go through ServerFixture.Call with a job key and method.
 * CallFromSession and PaidOrder build a RequestModel and run CoreFactory themselves, with a send
 * callback that returns 0. An order first lives in Redis under its RedisId (Create, AddItem, hold
 * and recall), and SaveOrder writes it to OrderLists and OrderItems rows, which the tests read
 * back. The helpers chain: NewStation feeds NewOrder, then AddItems, SavedOrder and PaidOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Repository.GlobalCache;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, so the static ParameterCache swap in
    /// Licensed does not overlap another test in "Server".
    /// </summary>
    [Collection("Server")]
    public class OrderTests
    {
        // The licensed state the order jobs read: CacheService would fill the parameter list (left empty here).
        internal static void Licensed(Action test)
        {
            // Anything a test adds to the new list (as PrintingMoreTests adds ReceiptPrintConfirm)
            // is dropped when the old list is put back, even if the test throws.
            var parameters = ParameterCache.Parameters;
            ParameterCache.Parameters = new List<SettingParameters>();
            try { test(); } finally { ParameterCache.Parameters = parameters; }
        }

        /// <summary>
        /// Appends eight hex characters of a new Guid, so names and ids do not clash with rows left
        /// by earlier runs against the same database.
        /// </summary>
        internal static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Inserts an active station and returns its generated Id. The order jobs answer "Station
        /// Not Found" for ids with no row.
        /// </summary>
        internal static string NewStation() =>
            MySqlORM.DB.GetRepository<SettingStations>().InsertOrUpdate(new SettingStations { Name = Unique("Lane"), Status = 1 }).Id;

        internal static JObject NewOrder(string station) => Ok(ServerFixture.Call("Orders.OrderList", "Create", stationId: station));

        /// <summary>
        /// Defaults to ItemType 0 and discountable. The extra fields merge over these, e.g. new {
        /// IsDiscountable = 0 } turns the default off.
        /// </summary>
        internal static JObject Item(string name, decimal price, int quantity, object extra = null)
        {
            var item = JObject.FromObject(new { Name = name, Price = price, Quantity = quantity, ItemType = 0, IsDiscountable = 1 });
            if (extra != null) item.Merge(JObject.FromObject(extra));
            return item;
        }

        /// <summary>
        /// Adds all items in one call and returns the recalculated order from Data.
        /// </summary>
        internal static JObject AddItems(JObject order, params JObject[] items) =>
            Ok(ServerFixture.Call("Orders.OrderList", "AddItem", new { RedisId = (string)order["RedisId"], Order = new { Items = items } }));

        // Create, fill and save an order of the given items at a station; returns the saved order.
        internal static JObject SavedOrder(string station, params JObject[] items)
        {
            var order = AddItems(NewOrder(station), items);
            // The whole Data object, RedisId and Order together, is the SaveOrder body.
            return Ok(ServerFixture.Call("Orders.OrderList", "SaveOrder", order, stationId: station));
        }

        // Save an order of the given items at a station and pay it in cash; returns the paid order.
        internal static JObject PaidOrder(string station, params JObject[] items)
        {
            var order = SavedOrder(station, items);
            // SaveOrder stores the order's Redis copy, with its ids, in the background: pay once it is there.
            string key = (string)order["RedisId"];
            // Polls up to 50 times at 100 ms, about 5 s, until the Redis copy's Order.Id matches
            // the saved id. After the last try the loop ends without an assert and Pay runs
            // anyway.
            for (int i = 0; i < 50 && (string)JObject.Parse(CSRedisORM.DB.Get(key))["Order"]["Id"] != (string)order["Order"]["Id"]; i++) System.Threading.Thread.Sleep(100);
            // A cash payment (TenderType 1, TransType 1) on shift "cash-shift" for exactly the
            // saved total.
            var request = new telviRo.Model.RequestModel { Key = "Orders.OrderTransaction", Method = "Pay", StationId = station, ShiftId = "cash-shift",
                Body = JsonConvert.SerializeObject(new { RedisId = key, TenderType = 1, TransType = 1, Amount = (decimal)order["Order"]["Total"] }) };
            return Ok(JObject.Parse(new telviRo.Core.CoreFactory().Run(request, message => 0).Body));
        }

        internal static JObject Ok(JObject response)
        {
            // The whole response is the assert message, so a failing job shows its Code and
            // Message. The result is null when Data is not an object, e.g. a count.
            Assert.True((int)response["Code"] == 0, response.ToString());
            return response["Data"] as JObject;
        }

        // As the server's socket session calls it: with the session's send, which OrderRefund/OrderExchange take before their job.
        internal static JObject CallFromSession(string key, string method, object body = null, string parameters = null, string stationId = null)
        {
            // A string body passes unchanged, null stays null, and any other object is serialized
            // to JSON.
            var request = new telviRo.Model.RequestModel { Key = key, Method = method, Parameters = parameters, Body = body as string ?? (body == null ? null : JsonConvert.SerializeObject(body)), StationId = stationId };
            return JObject.Parse(new telviRo.Core.CoreFactory().Run(request, message => 0).Body);
        }

        /// <summary>
        /// Builds "filter=" followed by URL-escaped JSON with one filter, e.g. Field "OrderId",
        /// Operator "Equal" and the value.
        /// </summary>
        internal static string Filter(string field, object value, string op = "Equal") =>
            "filter=" + Uri.EscapeDataString(JsonConvert.SerializeObject(new { Filters = new[] { new { Field = field, Operator = op, Value = value } } }));

        [Fact]
        public void OrderIsCreatedFilledSavedAndRead()
        {
            Licensed(() =>
            {
                string station = NewStation();
                // 2 × 2.50 + 1 × 1.25 = 6.25. The same total is checked on the OrderLists row and
                // through GetOne.
                var saved = SavedOrder(station, Item("Soda", 2.50m, 2), Item("Chips", 1.25m, 1));
                string id = (string)saved["Order"]["Id"];
                Assert.False(string.IsNullOrEmpty(id));

                var row = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == id).ToOne();
                Assert.Equal(6.25m, row.Total);
                Assert.Equal(station, row.StationId);
                Assert.Equal(2, MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == id).ToList().Count);

                var read = Ok(ServerFixture.Call("Orders.OrderList", "GetOne", id));
                Assert.Equal(6.25m, (decimal)read["Order"]["Total"]);
            });
        }

        [Fact]
        public void OrdersNeedAKnownStation()
        {
            Licensed(() =>
            {
                // The station is checked both at Create and again at SaveOrder: a valid order
                // whose StationId is rewritten before saving also fails.
                Assert.Equal("Station Not Found", (string)ServerFixture.Call("Orders.OrderList", "Create", stationId: "no-such-station")["Message"]);
                var order = AddItems(NewOrder(NewStation()), Item("Tea", 1m, 1));
                order["Order"]["StationId"] = "no-such-station";
                var saved = ServerFixture.Call("Orders.OrderList", "SaveOrder", order);
                Assert.NotEqual(0, (int)saved["Code"]);
                Assert.Equal("Station Not Found", (string)saved["Message"]);
            });
        }

        [Fact]
        public void OrderIsHeldAndRecalled()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var order = AddItems(NewOrder(station), Item("Milk", 3m, 1));
                string key = (string)order["RedisId"];

                // Holding removes the order's Redis key and adds it to the station's hold count
                // and list.
                Assert.Equal(1, (int)ServerFixture.Call("Orders.OrderList", "HoldOrder", order, stationId: station)["Data"]);
                Assert.False(CSRedisORM.DB.Exists(key));
                Assert.Equal(1, (int)ServerFixture.Call("Orders.OrderList", "GetHoldCount", stationId: station)["Data"]);
                var held = (JArray)ServerFixture.Call("Orders.OrderList", "GetHoldOrders", stationId: station)["Data"];
                Assert.Equal(key, (string)held.Single()["RedisId"]);

                // Recalling restores the Redis key and empties the hold list, so a second recall
                // by the same key fails.
                var recalled = Ok(ServerFixture.Call("Orders.OrderList", "GetHoldOrderByKey", new { RedisId = key }, stationId: station));
                Assert.Equal(3m, (decimal)recalled["Order"]["Total"]);
                Assert.True(CSRedisORM.DB.Exists(key));
                Assert.Equal(0, (int)ServerFixture.Call("Orders.OrderList", "GetHoldCount", stationId: station)["Data"]);

                var again = ServerFixture.Call("Orders.OrderList", "GetHoldOrderByKey", new { RedisId = key }, stationId: station);
                Assert.Equal("Order not found", (string)again["Message"]);
            });
        }

        [Fact]
        public void UnpaidOrderIsVoided()
        {
            Licensed(() =>
            {
                string station = NewStation();
                var saved = SavedOrder(station, Item("Bread", 4m, 1));
                string id = (string)saved["Order"]["Id"];
                // The notes are changed on the body before Void, and the row shows them next to
                // Status −1.
                saved["Order"]["Notes"] = "customer left";

                var voided = Ok(ServerFixture.Call("Orders.OrderList", "Void", saved, stationId: station));
                Assert.Equal(-1, (int)voided["Order"]["Status"]);
                var row = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == id).ToOne();
                Assert.Equal((sbyte)-1, row.Status);
                Assert.Equal("customer left", row.Notes);
            });
        }

        [Fact]
        public void RefundRecordsAreKeptAndSummedPerOrder()
        {
            // The OrderId has no order row behind it. Refund records are created and summed by
            // that id alone, and Remove leaves the summary empty.
            string order = Unique("order");
            var created = Ok(CallFromSession("Orders.OrderRefund", "Create", new { OrderId = order, Name = "Soda", Quantity = 1, Amount = 2.5m }));
            Assert.NotNull((string)created["Id"]);
            var refunds = CallFromSession("Orders.OrderRefund", "GetAll", parameters: Filter("OrderId", order));
            Assert.Equal(1, (int)refunds["Total"]);
            Assert.Equal(2.5m, (decimal)refunds["Data"][0]["Amount"]);

            var summary = Ok(ServerFixture.Call("Orders.OrderList", "GetRefundSummary", order));
            Assert.Single((JArray)summary["OrderItemRefunds"]);
            Assert.Equal(0, (int)CallFromSession("Orders.OrderRefund", "Remove", parameters: (string)created["Id"])["Code"]);
            Assert.Empty((JArray)Ok(ServerFixture.Call("Orders.OrderList", "GetRefundSummary", order))["OrderItemRefunds"]);
        }

        [Fact]
        public void PaidItemsAreRefundedUnderOneNewSummary()
        {
            Licensed(() =>
            {
                string station = NewStation();
                // Pays 2 × 2.5 = 5 in cash, then refunds one unit of 2.5 against the single
                // OrderItems line, by RefId.
                string id = (string)PaidOrder(station, Item("Soda", 2.5m, 2))["Order"]["Id"];
                var line = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == id).ToOne();
                var body = new
                {
                    OrderId = id, PaymentType = 1, PaymentProcessor = "CASH", PaymentAmount = 2.5m, Total = 2.5m, Order = new { Id = id },
                    Items = new[] { new { RefId = line.Id, line.ItemId, line.Name, Quantity = 1, Price = 2.5m, Amount = 2.5m } }
                };
                var refund = Ok(CallFromSession("Orders.OrderRefund", "RefundItems", body, stationId: station));
                // The refund opens one new summary, and the single refund row points to it through
                // SummaryId.
                string summary = (string)refund["OrderItemRefundSummary"].Single()["Id"];
                Assert.Equal(summary, (string)refund["OrderItemRefunds"].Single()["SummaryId"]);
                Assert.Equal(2.5m, MySqlORM.DB.Select<OrderItemRefundSummary>().Where(s => s.Id == summary).ToOne().Amount);
            });
        }

        [Fact]
        public void ExchangeItemsAreRecordedAndRemoved()
        {
            Licensed(() =>
            {
                string paid = (string)PaidOrder(NewStation(), Item("Cola", 2m, 2))["Order"]["Id"];
                string line = MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == paid).ToOne().Id;
                string order = Unique("order");
                // The exchange item belongs to a new order id and refers to the paid order and its
                // line through RefOrderId and ExchangeItemId.
                var created = Ok(ServerFixture.Call("Orders.OrderExchangeItem", "Create", new { OrderId = order, RefOrderId = paid, ExchangeItemId = line, Name = "Cola", Quantity = 1, Price = 2m, Total = 2m, Status = 1 }));
                string id = (string)created["Id"];
                // The paid order the item came from shows it as exchanged.
                Assert.Equal(1, (int)Ok(CallFromSession("Orders.OrderExchange", "GetOne", paid))["Order"]["Items"][0]["ExchangedQuantity"]);
                var all = CallFromSession("Orders.OrderExchange", "GetAll", parameters: Filter("OrderId", order));
                Assert.Equal(id, (string)all["Data"][0]["Id"]);
                // Remove by id deletes the row, leaving no exchange items for the order.
                Assert.Equal(0, (int)CallFromSession("Orders.OrderExchange", "Remove", parameters: id)["Code"]);
                Assert.Equal(0, MySqlORM.DB.Select<OrderExchangeItems>().Where(i => i.OrderId == order).ToList().Count);
            });
        }

        [Fact]
        public void CashbackIsRecordedAndItsRateAddsAFixedOrAPercentageCharge()
        {
            // Real shift, user and station rows are inserted so the ids read back on the cashback
            // list can be compared.
            string shift = MySqlORM.DB.GetRepository<BoardShiftLists>().InsertOrUpdate(new BoardShiftLists()).Id, station = NewStation();
            string cashier = MySqlORM.DB.GetRepository<Users>().InsertOrUpdate(new Users { Name = Unique("Cashier") }).Id;
            var list = Ok(ServerFixture.Call("Orders.OrderCashbackList", "Create", new { Amount = 20m, Charge = 1m, ShiftId = shift, OperatorId = cashier, StationId = station }));
            var read = Ok(ServerFixture.Call("Orders.OrderCashbackList", "GetOne", parameters: (string)list["Id"]));
            Assert.Equal(20m, (decimal)read["Amount"]);
            Assert.Equal(new[] { shift, cashier, station }, new[] { (string)read["ShiftId"], (string)read["OperatorId"], (string)read["StationId"] });

            var fixedRate = Ok(ServerFixture.Call("Orders.OrderCashbackItem", "Create", new { Name = Unique("Fixed"), Type = 1, Value = 20m, Rate = 1.5m }));
            var percentRate = Ok(ServerFixture.Call("Orders.OrderCashbackItem", "Create", new { Name = Unique("Percent"), Type = 2, Value = 20m, Rate = 5m }));
            // Type 1 adds Rate as a fixed amount: 20 + 1.5 = 21.5. Type 2 adds Rate as a
            // percentage: 20 + 5% of 20 = 21.
            Assert.Equal(21.5m, (decimal)Ok(ServerFixture.Call("Orders.OrderCashbackItem", "GetItemRate", parameters: (string)fixedRate["Id"]))["Amount"]);
            Assert.Equal(21m, (decimal)Ok(ServerFixture.Call("Orders.OrderCashbackItem", "GetItemRate", parameters: (string)percentRate["Id"]))["Amount"]);
            Assert.Equal("Get Item Failed", (string)ServerFixture.Call("Orders.OrderCashbackItem", "GetItemRate", parameters: "no-such-item")["Message"]);
        }

        [Fact]
        public void BottleReturnsAreRecordedAndTotalledPerStation()
        {
            string station = NewStation();
            // 10 × 0.05 = 0.5 and 4 × 0.10 = 0.4. GetAll's Total counts the rows (2), while
            // Data.Total sums the amounts (0.9).
            var first = Ok(ServerFixture.Call("Orders.OrderBottleReturn", "Create", new { Name = "Can", StationId = station, Quantity = 10, Price = 0.05m, Amount = 0.5m, Status = 1 }));
            Ok(ServerFixture.Call("Orders.OrderBottleReturn", "Create", new { Name = "Bottle", StationId = station, Quantity = 4, Price = 0.10m, Amount = 0.4m, Status = 1 }));

            var all = ServerFixture.Call("Orders.OrderBottleReturn", "GetAll", parameters: Filter("StationId", station));
            Assert.Equal(2, (int)all["Total"]);
            Assert.Equal(0.9m, (decimal)all["Data"]["Total"]);

            // After the first return is removed, only 0.4 is left, and removing the same id again
            // fails.
            Assert.Equal(0, (int)ServerFixture.Call("Orders.OrderBottleReturn", "Remove", parameters: (string)first["Id"])["Code"]);
            Assert.Equal(0.4m, (decimal)ServerFixture.Call("Orders.OrderBottleReturn", "GetAll", parameters: Filter("StationId", station))["Data"]["Total"]);
            Assert.Equal("Remove Failed", (string)ServerFixture.Call("Orders.OrderBottleReturn", "Remove", parameters: (string)first["Id"])["Message"]);
        }

        [Fact]
        public void OrderCreditIsRecordedAndOnlyAnOpenCreditShowsItsBalance()
        {
            string guid = Unique("credit");
            // While Status is 0, GetDetail by GUID gives the Balance of 12 as Credit, not the 15.
            var credit = Ok(ServerFixture.Call("Orders.OrderCredit", "Create", new { GUID = guid, Credit = 15m, Balance = 12m, Status = 0 }));
            Assert.Equal(guid, (string)Ok(ServerFixture.Call("Orders.OrderCredit", "GetOne", parameters: (string)credit["Id"]))["GUID"]);
            Assert.Equal(12m, (decimal)Ok(ServerFixture.Call("Orders.OrderCredit", "GetDetail", parameters: guid))["Credit"]);

            // Once Update sets Status to 1, GetDetail returns an object without a GUID.
            credit["Status"] = 1;
            Assert.Equal(0, (int)ServerFixture.Call("Orders.OrderCredit", "Update", credit)["Code"]);
            Assert.Null((string)Ok(ServerFixture.Call("Orders.OrderCredit", "GetDetail", parameters: guid))["GUID"]);
        }
    }
}
