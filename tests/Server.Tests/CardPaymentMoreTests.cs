/*
 * Drives bulk, semi, order-credit and house-account card jobs through CoreFactory against a
 * StandInTerminal on a loopback port, then checks the rows written to MySQL and Redis and the
 * commands the terminal logged. Each test builds a lane (a DeviceTerminals row pointing at the
 * terminal's port, plus a SettingStations row that uses it) and creates orders with the OrderTests
 * helpers. It then sends one or more requests through Run and reads back OrderLists and
 * Transactions rows. Run stamps every request with the fixed Shift, so tests can assert the shift
 * on recorded transactions. Every test except SemiPayOfAnUnknownOrderIsRefused runs inside
 * Licensed.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaxTerminal;
using telviRo.Common.DB;
using telviRo.Core;
using telviRo.Entity;
using telviRo.Model;
using Xunit;
using static Server.Tests.OrderTests;

namespace Server.Tests
{
    // PayBulk, SemiPay, OrderCredit Pay/Void and house-account Pay/Refund/Void with a card tender, against the stand-in PAX terminal.
    [Collection("Server")]
    public class CardPaymentMoreTests
    {
        /// <summary>
        /// Shift id sent with every request from Run; assertions compare Transactions.ShiftId
        /// against this value.
        /// </summary>
        private const string Shift = "card-shift-2";

        /// <summary>
        /// Serializes the body to JSON, wraps it in a RequestModel for the router key and method
        /// with the station and Shift, and runs it synchronously through a new CoreFactory. The
        /// response Body is parsed so tests can index Code, Message and Data directly.
        /// </summary>
        private static JObject Run(string key, string method, object body, string station)
        {
            var request = new RequestModel { Key = key, Method = method, Body = JsonConvert.SerializeObject(body), StationId = station, ShiftId = Shift };
            return JObject.Parse(new CoreFactory().Run(request).Body);
        }

        // A terminal row at the stand-in's port and a station that uses it.
        private static (DeviceTerminals Terminal, string Station) Lane(StandInTerminal pax)
        {
            // InsertOrUpdate returns the saved row, and the station below references that row's
            // Id; Unique names keep rows from separate tests apart.
            var terminal = MySqlORM.DB.GetRepository<DeviceTerminals>().InsertOrUpdate(new DeviceTerminals
            {
                Name = Unique("PAX"), Manufacturer = "PAX", CommunicationType = "TCP",
                Ip = "127.0.0.1", Port = pax.Port.ToString(), TimeOut = "5000", IsStandAlone = 0, IsScreenPinpad = 1, Status = 1
            });
            var station = MySqlORM.DB.GetRepository<SettingStations>().InsertOrUpdate(new SettingStations { Name = Unique("Card lane"), Status = 1, Terminal = terminal.Id });
            return (terminal, station.Id);
        }

        /// <summary>
        /// Builds the anonymous card-tender body shared by PayBulk, SemiPay, OrderCredit and
        /// house-account requests. RedisId is read from the order when one is given, and a null
        /// order gives a null RedisId, which the merged-payment test relies on. transType defaults
        /// to 1, and the refund call passes 2 with a negative amount.
        /// </summary>
        private static object Card(JObject order, decimal amount, string station = null, string orderId = null, int transType = 1, string definition = null,
            DeviceTerminals terminal = null) => new
        {
            RedisId = (string)order?["RedisId"], OrderId = orderId, StationId = station, DefinitionId = definition, Terminal = terminal,
            TenderType = 2, TerminalTenderType = 0, TransType = transType, Amount = amount
        };

        /// <summary>
        /// Finds the MySQL order saved from a Redis order by matching RedisKey against the order's
        /// RedisId.
        /// </summary>
        private static OrderLists Saved(JObject order)
        {
            string key = (string)order["RedisId"];
            return MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne();
        }

        /// <summary>
        /// All Transactions rows for an order, as an array so Assert.Single and Assert.Empty can
        /// check the count.
        /// </summary>
        private static Transactions[] Paid(string orderId) => MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == orderId).ToList().ToArray();

        /// <summary>
        /// Transactions recorded against a house-account member, matched through DefinitionId.
        /// </summary>
        private static Transactions[] OfMember(string member) => MySqlORM.DB.Select<Transactions>().Where(t => t.DefinitionId == member).ToList().ToArray();

        [Fact]
        public void PayBulkChargesTheFirstOrderOnTheTerminalAndRecordsTheOthersStandAlone()
        {
            // One PayBulk request carries two card lines, 5.00 for the first order and 3.00 for
            // the second. Only the first reaches the terminal; the second is written with
            // EntryMode StandAlone, and both orders end with PaymentStatus 1.
            Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var first = SavedOrder(lane.Station, Item("Bulk A", 5.00m, 1));
                var second = SavedOrder(lane.Station, Item("Bulk B", 3.00m, 1));
                var paid = Run("Orders.OrderTransaction", "PayBulk", new[]
                {
                    Card(first, 5.00m, orderId: (string)first["Order"]["Id"]), Card(second, 3.00m, orderId: (string)second["Order"]["Id"])
                }, lane.Station);
                Assert.Equal(0, (int)paid["Code"]);
                // Assert.Single with a predicate fails if the terminal logged a second T00,
                // showing the second line never went to the terminal.
                Assert.Single(pax.Commands, c => c == "T00");
                Assert.Equal(1, Saved(first).PaymentStatus);
                Assert.Equal(1, Saved(second).PaymentStatus);
                Assert.Equal(5.00m, Assert.Single(Paid((string)first["Order"]["Id"])).ApproveAmount);
                var standAlone = Assert.Single(Paid((string)second["Order"]["Id"]));
                Assert.Equal("StandAlone", standAlone.EntryMode);
                Assert.Equal(3.00m, standAlone.ApproveAmount);
            });
        }

        [Fact]
        public void PayBulkWithoutAnOrderRecordsAMergedPayment()
        {
            Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                // A PayBulk line with no order (null RedisId and OrderId) is still charged at the
                // terminal.
                Assert.Equal(0, (int)Run("Orders.OrderTransaction", "PayBulk", new[] { Card(null, 9.00m) }, lane.Station)["Code"]);
                Assert.Contains("T00", pax.Commands);
                // With no order to look it up by, the row is found by StationId; it is the single
                // merged transaction, with IsMergePay 1 and an empty OrderId.
                var merged = Assert.Single(MySqlORM.DB.Select<Transactions>().Where(t => t.StationId == lane.Station).ToList());
                Assert.Equal(1, merged.IsMergePay);
                Assert.Equal(9.00m, merged.ApproveAmount);
                Assert.True(string.IsNullOrEmpty(merged.OrderId));
            });
        }

        [Fact]
        public void SemiPaySavesTheOrderRecordsTheCardPaymentAndMarksItPaid()
        {
            Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                // The order exists only in Redis (NewOrder plus AddItems, never saved); SemiPay
                // saves it, charges 6.00 and returns it with TotalPaid 6.00.
                var order = AddItems(NewOrder(lane.Station), Item("Semi item", 6.00m, 1));
                var paid = Run("Orders.OrderTransaction", "SemiPay", Card(order, 6.00m), lane.Station);
                Assert.Equal(0, (int)paid["Code"]);
                Assert.Equal(6.00m, (decimal)paid["Data"]["Order"]["TotalPaid"]);
                Assert.Contains("T00", pax.Commands);
                var saved = Saved(order);
                Assert.Equal(1, saved.PaymentStatus);
                // The Redis copy already carries the saved MySQL Id when read straight after the
                // call, with no polling, unlike the OrderCredit void test below.
                Assert.Equal(saved.Id, (string)JObject.Parse(CSRedisORM.DB.Get((string)order["RedisId"]))["Order"]["Id"]);
                var sale = Assert.Single(Paid(saved.Id));
                Assert.Equal(lane.Terminal.Id, sale.TerminalId);
                Assert.Equal(Shift, sale.ShiftId);
            });
        }

        [Fact]
        public void SemiPayOfAnUnknownOrderIsRefused()
        {
            // No Licensed wrapper here; the unknown RedisId is refused with No Order Found and
            // nothing is sent, so the terminal's command list stays empty.
            using var pax = new StandInTerminal();
            var lane = Lane(pax);
            var paid = Run("Orders.OrderTransaction", "SemiPay", new { RedisId = "no-such-order", TenderType = 2, TerminalTenderType = 0, TransType = 1, Amount = 1m }, lane.Station);
            Assert.Equal("No Order Found", (string)paid["Message"]);
            Assert.Empty(pax.Commands);
        }

        // The order, its items and the card transaction are saved, and a store credit of the amount paid is issued.
        [Fact]
        public void OrderCreditPayChargesTheCardAndIssuesAStoreCredit()
        {
            Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = AddItems(NewOrder(lane.Station), Item("Credit item", 4.00m, 1));
                // OrderCredit Pay is given the terminal row itself as well as the station.
                var paid = Run("Orders.OrderCredit", "Pay", Card(order, 4.00m, lane.Station, terminal: lane.Terminal), lane.Station);
                Assert.Equal(0, (int)paid["Code"]);
                Assert.Contains("T00", pax.Commands);
                var saved = Saved(order);
                Assert.Equal(4.00m, saved.TotalPaid);
                Assert.Equal(1, saved.PaymentStatus);
                Assert.Single(MySqlORM.DB.Select<OrderItems>().Where(i => i.OrderId == saved.Id).ToList());
                var sale = Assert.Single(Paid(saved.Id));
                Assert.Equal(lane.Terminal.Id, sale.TerminalId);
                // The credit and the sale point at each other: the credit's TransId is the sale
                // Id, and the sale's OrderCreditRefId is the credit Id; the credit's Balance
                // equals the 4.00 paid.
                var credit = MySqlORM.DB.Select<OrderCredits>().Where(c => c.OrderId == saved.Id).ToOne();
                Assert.Equal(4.00m, credit.Balance);
                Assert.Equal(sale.Id, credit.TransId);
                Assert.Equal(credit.Id, sale.OrderCreditRefId);
            });
        }

        [Fact]
        public void OrderCreditVoidReversesTheCardAndLeavesTheOrderUnpaid()
        {
            Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = AddItems(NewOrder(lane.Station), Item("Void credit item", 5.00m, 1));
                Assert.Equal(0, (int)Run("Orders.OrderCredit", "Pay", Card(order, 5.00m, lane.Station, terminal: lane.Terminal), lane.Station)["Code"]);
                var saved = Saved(order);
                var sale = Assert.Single(Paid(saved.Id));
                // Pay stores the order's Redis copy (with its Id) in the background.
                string key = (string)order["RedisId"];
                // Polls Redis at most 50 times, 100 ms apart (about 5 s), until the stored order
                // carries the saved Id; on timeout the loop just ends and Void is sent anyway.
                for (int i = 0; i < 50 && (string)JObject.Parse(CSRedisORM.DB.Get(key))["Order"]["Id"] != saved.Id; i++) Thread.Sleep(100);

                // Void is given the recorded sale's Id and OrigRefNum together with the order, its
                // RedisId, the station and the terminal row.
                var voided = Run("Orders.OrderCredit", "Void", new
                {
                    sale.Id, OrderId = saved.Id, RedisId = key, StationId = lane.Station, lane.Terminal,
                    TenderType = 2, TerminalTenderType = 0, Amount = 5.00m, sale.OrigRefNum
                }, lane.Station);
                Assert.Equal(0, (int)voided["Code"]);
                // Two T00 commands in total: one from Pay and one from Void.
                Assert.Equal(2, pax.Commands.Count(c => c == "T00"));
                Assert.Equal(0m, (decimal)voided["Data"]["Order"]["TotalPaid"]);
                // The voided sale keeps its row with Status -1 rather than being removed, the
                // response shows TotalPaid 0, and the order drops back to PaymentStatus 0.
                Assert.Equal(-1, (int)MySqlORM.DB.Select<Transactions>().Where(t => t.Id == sale.Id).ToOne().Status);
                Assert.Equal(0, Saved(order).PaymentStatus);
            });
        }

        [Fact]
        public void HouseAccountPayRefundAndVoidGoThroughTheTerminal()
        {
            Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                // Creates a member with 100 credits; its Id is sent as DefinitionId in each card
                // body below, which is how OfMember finds the rows.
                string member = (string)Ok(ServerFixture.Call("HouseAccount.Account", "Create", new { Name = Unique("Card member"), Credits = 100m, Status = 1 }))["Id"];
                // The order has no items; the amounts charged come from the Card bodies, not from
                // an order total.
                var order = NewOrder(lane.Station);

                var paid = Run("HouseAccount.HouseAccountTransaction", "Pay", Card(order, 25.00m, lane.Station, definition: member), lane.Station);
                Assert.Equal(0, (int)paid["Code"]);
                var payment = Assert.Single(OfMember(member));
                Assert.Equal(25.00m, payment.ApproveAmount);
                Assert.Equal(lane.Terminal.Id, payment.TerminalId);
                Assert.Equal(Shift, payment.ShiftId);
                // The response's Data.OrderTransaction.Id is the same row that was found by
                // DefinitionId.
                Assert.Equal(payment.Id, (string)paid["Data"]["OrderTransaction"]["Id"]);

                // Refund sends -10.00 with TransType 2; the stored refund row holds ApproveAmount
                // 10.00, a positive value.
                var refund = Run("HouseAccount.HouseAccountTransaction", "Refund", Card(order, -10.00m, lane.Station, transType: 2, definition: member), lane.Station);
                Assert.Equal(0, (int)refund["Code"]);
                Assert.Equal(10.00m, Assert.Single(OfMember(member), t => t.TransType == 2).ApproveAmount);

                // Void carries the original payment's Id, TerminalId and OrigRefNum. Afterwards
                // the terminal has logged three T00 commands (pay, refund and void), the payment
                // has Status -1, and one new row with TransType 16 exists for the member.
                var voided = Run("HouseAccount.HouseAccountTransaction", "Void", new
                {
                    payment.Id, StationId = lane.Station, payment.TerminalId, TenderType = 2, TerminalTenderType = 0, Amount = 25.00m,
                    payment.OrigRefNum, DefinitionId = member
                }, lane.Station);
                Assert.Equal(0, (int)voided["Code"]);
                Assert.Equal(3, pax.Commands.Count(c => c == "T00"));
                Assert.Equal(-1, (int)MySqlORM.DB.Select<Transactions>().Where(t => t.Id == payment.Id).ToOne().Status);
                Assert.Single(OfMember(member), t => t.TransType == 16);
            });
        }

        [Fact]
        public void DeclinedHouseAccountPayRecordsNothing()
        {
            Licensed(() =>
            {
                // DeclineAmount "1500" is paired with the 15.00 charge below; the request comes
                // back with Code 402 even though the terminal received the T00.
                using var pax = new StandInTerminal { DeclineAmount = "1500" };
                var lane = Lane(pax);
                // The member id is only a unique string with no account created for it; after the
                // decline, no Transactions row exists under it.
                string member = Unique("declined member");
                var paid = Run("HouseAccount.HouseAccountTransaction", "Pay", Card(NewOrder(lane.Station), 15.00m, lane.Station, definition: member), lane.Station);
                Assert.Equal(402, (int)paid["Code"]);
                Assert.Contains("T00", pax.Commands);
                Assert.Empty(OfMember(member));
            });
        }
    }
}
