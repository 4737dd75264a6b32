/*
 * Runs card payment jobs through CoreFactory with a database Terminal row that points at a
 * StandInTerminal on loopback, then checks the JSON reply, the command codes the StandInTerminal
 * received, and the rows saved through MySqlORM.DB. Each test builds a lane (a terminal row and a
 * station row using it), usually an order with one item, and then calls Run with a key such as
 * "Orders.OrderTransaction" and a method such as "Pay", "Void", "Refund" or "AdjustTips". Most
 * tests wrap their body in OrderTests.Licensed; the EBT balance and terminal manage tests call Run
 * directly. The "Server" collection makes xUnit run these tests one after another with other
 * classes in that collection.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaxTerminal;
using telviRo.Common.DB;
using telviRo.Core;
using telviRo.Entity;
using telviRo.Model;
using Xunit;

namespace Server.Tests
{
    // Card jobs through CoreFactory against the stand-in PAX terminal on a loopback port.
    [Collection("Server")]
    public class CardPaymentTests
    {
        /// <summary>
        /// Sent as ShiftId on every request; the credit pay test checks it is stamped on the saved
        /// Transactions row.
        /// </summary>
        private const string Shift = "card-shift";
        // A signature as the screen sends it: a base64 PNG (one black pixel).
        private const string Dot = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg==";

        /// <summary>
        /// A string body is passed as it is, and any other object is serialized to JSON; the reply
        /// Body is parsed so tests can read "Code", which each successful call is expected to
        /// return as 0, and "Data".
        /// </summary>
        private static JObject Run(string key, string method, object body, string station)
        {
            var request = new RequestModel
            {
                Key = key,
                Method = method,
                Body = body as string ?? JsonConvert.SerializeObject(body),
                StationId = station,
                ShiftId = Shift
            };
            return JObject.Parse(new CoreFactory().Run(request).Body);
        }

        // A terminal row at the stand-in's port and a station that uses it.
        internal static (DeviceTerminals Terminal, string Station) Lane(StandInTerminal pax)
        {
            // A random six-character suffix keeps each row's name different from earlier runs;
            // IsStandAlone starts at 0 and the AdjustTips test later flips it to 1.
            var terminal = MySqlORM.DB.GetRepository<DeviceTerminals>().InsertOrUpdate(new DeviceTerminals
            {
                Name = "PAX " + Guid.NewGuid().ToString("N").Substring(0, 6), Manufacturer = "PAX", CommunicationType = "TCP",
                Ip = "127.0.0.1", Port = pax.Port.ToString(), TimeOut = "5000", IsStandAlone = 0, IsScreenPinpad = 1, Status = 1
            });
            var station = MySqlORM.DB.GetRepository<SettingStations>().InsertOrUpdate(new SettingStations
            {
                Name = "Card lane " + Guid.NewGuid().ToString("N").Substring(0, 6), Status = 1, Terminal = terminal.Id
            });
            return (terminal, station.Id);
        }

        private static JObject Order(string station, decimal price)
        {
            var order = OrderTests.NewOrder(station);
            // One item at the given price with quantity 1, so price is the order total.
            return OrderTests.AddItems(order, OrderTests.Item("Card item", price, 1));
        }

        private static JObject Pay(JObject order, string station, decimal amount, int tender = 2, int terminalTender = 0)
        {
            // Defaults TenderType 2, TerminalTenderType 0 and TransType 1 are what every card sale
            // here uses; the order is identified by its RedisId.
            return Run("Orders.OrderTransaction", "Pay", new
            {
                RedisId = (string)order["RedisId"], TenderType = tender, TerminalTenderType = terminalTender, TransType = 1, Amount = amount
            }, station);
        }

        private static OrderLists Saved(JObject order)
        {
            string key = (string)order["RedisId"];
            // The saved order row is found by matching RedisKey to the RedisId from the order
            // JSON.
            return MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne();
        }

        private static Transactions[] Paid(string orderId)
        {
            return MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == orderId).ToList().ToArray();
        }

        [Fact]
        public void CreditPayChargesTheTerminalAndPaysTheOrder()
        {
            OrderTests.Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = Order(lane.Station, 12.50m);
                var paid = Pay(order, lane.Station, 12.50m);
                Assert.Equal(0, (int)paid["Code"]);
                Assert.Equal(12.50m, (decimal)paid["Data"]["Order"]["TotalPaid"]);
                Assert.Contains("T00", pax.Commands);
                var saved = Saved(order);
                // PaymentStatus 1 is what a fully paid order gets; the decline test expects 0 and
                // the partial test 2.
                Assert.Equal(1, saved.PaymentStatus);
                var transaction = Assert.Single(Paid(saved.Id));
                Assert.Equal(12.50m, transaction.ApproveAmount);
                Assert.Equal(lane.Terminal.Id, transaction.TerminalId);
                Assert.False(string.IsNullOrEmpty(transaction.AuthCode));
                Assert.Equal(Shift, transaction.ShiftId);
            });
        }

        [Fact]
        public void DeclinedPayLeavesTheOrderUnpaidAndRecordsNoTransaction()
        {
            OrderTests.Licensed(() =>
            {
                // The order of 7.00 is declined only because "700" matches, so the amount reaches
                // the terminal as a whole number of cents.
                using var pax = new StandInTerminal { DeclineAmount = "700" };
                var lane = Lane(pax);
                var order = Order(lane.Station, 7.00m);
                var paid = Pay(order, lane.Station, 7.00m);
                Assert.Equal(0m, (decimal)paid["Data"]["Order"]["TotalPaid"]);
                // T00 is still recorded, so the sale was sent and then declined, and no
                // Transactions row is written.
                Assert.Contains("T00", pax.Commands);
                var saved = Saved(order);
                Assert.Equal(0, saved.PaymentStatus);
                Assert.Empty(Paid(saved.Id));
            });
        }

        [Fact]
        public void PayWithTheTerminalGoneLeavesTheOrderUnpaid()
        {
            OrderTests.Licensed(() =>
            {
                // Not in a using block: it is disposed before Pay, leaving the terminal row
                // pointing at a port nothing serves.
                var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = Order(lane.Station, 4.00m);
                pax.Dispose();
                var paid = Pay(order, lane.Station, 4.00m);
                Assert.Equal(0m, (decimal)paid["Data"]["Order"]["TotalPaid"]);
                var saved = Saved(order);
                Assert.Equal(0, saved.PaymentStatus);
                Assert.Empty(Paid(saved.Id));
            });
        }

        [Fact]
        public void PartialCreditPayLeavesTheOrderPartlyPaid()
        {
            OrderTests.Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = Order(lane.Station, 10.00m);
                var paid = Pay(order, lane.Station, 4.00m);
                // Paying 4.00 of a 10.00 order sets TotalPaid to 4.00 and PaymentStatus to 2.
                Assert.Equal(4.00m, (decimal)paid["Data"]["Order"]["TotalPaid"]);
                Assert.Equal(2, Saved(order).PaymentStatus);
            });
        }

        [Fact]
        public void VoidReversesTheCardPaymentOnTheTerminal()
        {
            OrderTests.Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = Order(lane.Station, 6.00m);
                Pay(order, lane.Station, 6.00m);
                var saved = Saved(order);
                Assert.Equal(1, saved.PaymentStatus);
                var sale = Assert.Single(Paid(saved.Id));
                var voided = Run("Orders.OrderTransaction", "Void", new
                {
                    sale.Id, OrderId = saved.Id, RedisId = (string)order["RedisId"], StationId = lane.Station, sale.TerminalId,
                    TenderType = 2, TerminalTenderType = 0, Amount = 6.00m, sale.OrigRefNum
                }, lane.Station);
                Assert.Equal(0, (int)voided["Code"]);
                // Skip(1) drops the sale's own T00, so this passes only if a second T00 was sent
                // for the void.
                Assert.Contains("T00", pax.Commands.Skip(1));
                // A voided transaction keeps its row with Status -1, and the order falls back to
                // unpaid.
                Assert.Equal(-1, (int)MySqlORM.DB.Select<Transactions>().Where(t => t.Id == sale.Id).ToOne().Status);
                Assert.Equal(0, Saved(order).PaymentStatus);
            });
        }

        [Fact]
        public void RefundReturnsTheAmountToTheCard()
        {
            OrderTests.Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = Order(lane.Station, 8.00m);
                Pay(order, lane.Station, 8.00m);
                var saved = Saved(order);
                var refund = Run("Orders.OrderTransaction", "Refund", new
                {
                    OrderId = saved.Id, RedisId = (string)order["RedisId"], StationId = lane.Station, TenderType = 2, TerminalTenderType = 0,
                    TransType = 2, Amount = -3.00m
                }, lane.Station);
                Assert.Equal(0, (int)refund["Code"]);
                var returned = Assert.Single(Paid(saved.Id), t => t.TransType == 2);
                Assert.Equal(3.00m, returned.ApproveAmount);
            });
        }

        [Fact]
        public void AdjustTipsAddsTheTipToThePaidTransaction()
        {
            OrderTests.Licensed(() =>
            {
                using var pax = new StandInTerminal();
                var lane = Lane(pax);
                var order = Order(lane.Station, 20.00m);
                Pay(order, lane.Station, 20.00m);
                var saved = Saved(order);
                var sale = Assert.Single(Paid(saved.Id));
                var adjusted = Run("Orders.OrderTransaction", "AdjustTips", new
                {
                    sale.Id, OrderId = saved.Id, StationId = lane.Station, TenderType = 2, TerminalTenderType = 0, TransType = 6,
                    sale.OrigRefNum, Tips = new[] { new { OrderId = saved.Id, TransactionId = sale.Id, Tips = 3.00m, TenderType = 2 } }
                }, lane.Station);
                Assert.Equal(0, (int)adjusted["Code"]);
                // In the first adjust the terminal is not stand-alone and the sale's OrigRefNum is
                // passed; the tip lands in TransactionTips.
                Assert.Equal(3.00m, MySqlORM.DB.Select<TransactionTips>().Where(t => t.TransactionId == sale.Id).ToOne().Tips);

                // On a stand-alone terminal the adjust is recorded here, with the signature taken on the screen.
                MySqlORM.DB.Update<DeviceTerminals>().Set(t => t.IsStandAlone, (sbyte)1).Where(t => t.Id == lane.Terminal.Id).ExecuteAffrows();
                Assert.Equal(0, (int)Run("Orders.OrderTransaction", "AdjustTips", new
                {
                    sale.Id, OrderId = saved.Id, StationId = lane.Station, TenderType = 2, TerminalTenderType = 0, TransType = 6, Signature = Dot,
                    Tips = new[] { new { OrderId = saved.Id, TransactionId = sale.Id, Tips = 4.00m, TenderType = 2 } }
                }, lane.Station)["Code"]);
                // The second adjust sends the Dot signature and no OrigRefNum; the sale row's
                // SignatureId must then name a saved TransactionSignatures row.
                string signature = MySqlORM.DB.Select<Transactions>().Where(t => t.Id == sale.Id).ToOne().SignatureId;
                Assert.NotNull(MySqlORM.DB.Select<TransactionSignatures>().Where(t => t.Id == signature).ToOne());
            });
        }

        [Fact]
        public void EbtBalanceAsksTheTerminal()
        {
            // Runs without OrderTests.Licensed and needs no order, only a lane.
            using var pax = new StandInTerminal();
            var lane = Lane(pax);
            var balance = Run("Orders.OrderTransaction", "EbtBalance", new
            {
                StationId = lane.Station, TenderType = 3, TerminalTenderType = 2, TransType = 23, EbtType = "F"
            }, lane.Station);
            Assert.Equal(0, (int)balance["Code"]);
            Assert.Contains("T04", pax.Commands);
            // 100.00 matches the 10000 the StandInTerminal gives as its first balance in
            // TerminalJobTests, read as cents.
            Assert.Equal(100.00m, (decimal)balance["Data"]["Balance"]);
        }

        [Fact]
        public void TerminalManageBatchAndCancelReachTheTerminal()
        {
            using var pax = new StandInTerminal();
            var lane = Lane(pax);
            // The manage and batch calls take the whole terminal row, while Cancel takes only the
            // station and terminal Ids.
            var model = new { Terminal = lane.Terminal, StationId = lane.Station };
            // The server reports the terminal's response code as "0", not the "000000" the library
            // tests see.
            Assert.Equal("0", (string)Run("Terminals.TerminalManage", "Manage", model, lane.Station)["Data"]["ResponseCode"]);
            Assert.Contains("A00", pax.Commands);
            var batch = Run("Terminals.TerminalBatch", "Batch", model, lane.Station);
            Assert.Equal("0", (string)batch["Data"]["ResponseCode"]);
            Assert.Contains("B00", pax.Commands);
            Assert.Equal(0, (int)Run("Terminals.Terminal", "Cancel", new { Id = lane.Station, Terminal = lane.Terminal.Id }, lane.Station)["Code"]);
        }
    }
}
