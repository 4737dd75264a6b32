/*
 * Tests that print receipts through the whole server path to a receipt printer and a PAX terminal
 * listening on local TCP ports, then check both the raw job and the rendered HTML. The constructor
 * inserts a template with one module per TemplateKey, a printer on standIn.Port, a terminal on
 * pax.Port and a station tied to both. Each test sends its requests for that station through Run
 * and waits for jobs on standIn. CompileViews runs once per process before the first test.
 * AssertPrinted checks a job decodes to a 576-wide image with ink on it, and Html renders a view
 * against a model to check its text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaxTerminal;
using ReceiptPrinter;
using SkiaSharp;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Core;
using telviRo.Entity;
using telviRo.Model;
using telviRo.RazorTemplate;
using telviRo.Repository.Services;
using Xunit;

namespace Server.Tests
{
    // The receipts PrintingTests leaves out: bottle return, EBT balance, card receipt, order credit, time clock, lottery, merge pay.
    [Collection("Server")]
    public class PrintingMoreTests : IDisposable
    {
        /// <summary>
        /// Static, because xUnit builds a new instance for every test. It is set only after all
        /// views are found compiled.
        /// </summary>
        private static bool viewsCompiled;
        private readonly StandInPrinter standIn;
        private readonly StandInTerminal pax;
        private readonly string station;

        public PrintingMoreTests()
        {
            // Each instance has its own temp directory and its own printer and terminal ports, so
            // one test never sees another's jobs. Dispose closes both.
            standIn = new StandInPrinter(Path.Combine(Path.GetTempPath(), "printing-more-" + Guid.NewGuid().ToString("N")));
            pax = new StandInTerminal();
            string template = Insert(new DevicePrintersTemplates { Title = Unique("Template") }).Id;
            // One module per TemplateKey: the key is the enum's number as text, the module is its
            // name, and there is one copy, so every receipt kind has an entry in the template.
            foreach (PrinterEnum.TemplateKey key in Enum.GetValues(typeof(PrinterEnum.TemplateKey)))
                Insert(new DevicePrintersTemplatesModules { TemplateId = template, Key = ((int)key).ToString(), Module = key.ToString(), Copy = 1 });
            // ComType 2 with this Ip and Port sends jobs to standIn. PaperSize 576 is the pixel
            // width AssertPrinted expects.
            var printer = Insert(new DevicePrinters
            {
                Title = Unique("Printer"), Type = (sbyte)PrinterEnum.PrinterType.ReceiptPrinter, ComType = 2, Ip = "127.0.0.1", Port = standIn.Port, PaperSize = 576, TemplateId = template, Status = 1
            });
            var terminal = Insert(new DeviceTerminals
            {
                Name = Unique("PAX"), Manufacturer = "PAX", CommunicationType = "TCP", Ip = "127.0.0.1", Port = pax.Port.ToString(), TimeOut = "5000", IsStandAlone = 0, IsScreenPinpad = 1, Status = 1
            });
            // Run sends every request with this station's Id, which is what leads each job to this
            // printer and terminal.
            station = Insert(new SettingStations { Name = Unique("Lane"), Status = 1, ReceiptPrinter = printer.Id, Terminal = terminal.Id }).Id;
            if (!viewsCompiled) CompileViews();
        }

        public void Dispose()
        {
            pax.Dispose();
            standIn.Dispose();
        }

        // As PrintingTests: what CacheService does after its licence line.
        private static void CompileViews()
        {
            // Starting a second early counts a view written in the same second as the call as
            // fresh.
            var start = DateTime.Now.AddSeconds(-1);
            string views = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "View");
            new PrinterService().InitReceipt();
            var deadline = DateTime.Now.AddMinutes(3);
            // v[..^7] strips ".cshtml". The loop waits until every view has a file of that name
            // not older than start, and fails after 3 minutes.
            while (Directory.GetFiles(views, "*.cshtml").Any(v => !File.Exists(v[..^7]) || File.GetLastWriteTime(v[..^7]) < start))
            {
                Assert.True(DateTime.Now < deadline, "views not compiled");
                System.Threading.Thread.Sleep(200);
            }
            viewsCompiled = true;
        }

        private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static T Insert<T>(T row) where T : class => MySqlORM.DB.GetRepository<T>().InsertOrUpdate(row);

        /// <summary>
        /// Builds the body the same way as OrderTests.CallFromSession, and adds ShiftId
        /// "print2-shift" and an optional token.
        /// </summary>
        private JObject Run(string key, string method, object body, string parameters = null, string token = null)
        {
            var request = new RequestModel { Key = key, Method = method, Body = body == null ? null : body as string ?? JsonConvert.SerializeObject(body), Parameters = parameters, StationId = station, ShiftId = "print2-shift", Token = token };
            return JObject.Parse(new CoreFactory().Run(request, message => 0).Body);
        }

        private static JObject Ok(JObject response)
        {
            // Unlike OrderTests.Ok, this returns the whole response, so callers read ["Data"]
            // themselves.
            Assert.True((int)response["Code"] == 0, (string)response["Message"]);
            return response;
        }

        // The job's raster decodes to a PNG of the paper's width with both ink and paper on it.
        private static void AssertPrinted(string job)
        {
            var png = EscPosRaster.ToPng(File.ReadAllBytes(job));
            Assert.NotNull(png);
            using var image = SKBitmap.Decode(png);
            Assert.Equal(576, image.Width);
            // Samples every second pixel in both directions, a quarter of all pixels, and counts
            // samples with red below 128 as ink.
            int ink = 0;
            for (int y = 0; y < image.Height; y += 2)
                for (int x = 0; x < image.Width; x += 2)
                    if (image.GetPixel(x, y).Red < 128) ink++;
            // At least 50 ink samples, and at most area / 8, which is half of the samples. For a
            // 576 × 1000 image, that is 144000 samples and at most 72000 of them ink.
            Assert.InRange(ink, 50, image.Width * image.Height / 8);
        }

        private static string Html(string view, object model)
        {
            var service = new TemplateService(model);
            service.SetPageSize(576);
            service.SetTemplate(view);
            // GetTemplate is private, so it is called by reflection to get the rendered HTML
            // without printing.
            return (string)typeof(TemplateService).GetMethod("GetTemplate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        [Fact]
        public void BottleReturnRecordsTheRefundAndPrintsItsReceipt()
        {
            // A bare order row for the station. Refunding 9 × 0.05 = 0.45 must print one job and
            // store one Transactions row of −0.45 with TransType 2.
            var order = Insert(new OrderLists { StationId = station, Status = 1 });
            var body = new
            {
                OrderId = order.Id, PaymentType = 1, PaymentAmount = 0.45m, Order = new { OperatorName = "Ann" },
                BottleReturns = new[] { new { Name = "Can", Quantity = 9, Price = 0.05m, Amount = 0.45m } }
            };
            var refund = Ok(Run("Orders.OrderBottleReturn", "RefundBottles", body));
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            var returned = Assert.Single(MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == order.Id).ToList());
            Assert.Equal(-0.45m, returned.Amount);
            Assert.Equal(2, (int)returned.TransType);
            var data = refund["Data"].ToObject<RefundItemModel>();
            // The BottleReturn view is rendered from the returned bottle lines and refund
            // transaction.
            var model = new OrderModel { Order = new OrderListModel { BottleReturns = data.BottleReturns, Transactions = new() { data.RefundTransaction } } };
            Assert.Contains("9 x Can", Html("BottleReturn", model));
            Assert.Contains("-0.45", Html("BottleReturn", model));
        }

        [Fact]
        public void BottleReturnForAnUnknownOrderFailsAndPrintsNothing()
        {
            var body = new { OrderId = "no-such-order", PaymentType = 1, PaymentAmount = 1m, Order = new { OperatorName = "Ann" } };
            var refund = Run("Orders.OrderBottleReturn", "RefundBottles", body);
            Assert.NotEqual(0, (int)refund["Code"]);
            Assert.Equal("Order Not Found", (string)refund["Message"]);
            // Gives any print half a second to arrive before asserting that none did.
            System.Threading.Thread.Sleep(500);
            Assert.Empty(standIn.Jobs);
        }

        [Fact]
        public void EbtBalancePrintsTheBalanceReceipt()
        {
            var balance = Ok(Run("Orders.OrderTransaction", "EbtBalance", new { StationId = station, TenderType = 3, TerminalTenderType = 2, TransType = 23, EbtType = "F" }));
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            // The stored TransactionResponse is deserialized for the EbtBalance view, whose HTML
            // must show 100.00.
            var transaction = balance["Data"].ToObject<Transactions>();
            var model = new OrderModel
            {
                Order = new OrderListModel(), OrderTransaction = transaction,
                TransactionResponse = SerializeData.DeserializeObject<telviRo.Model.Terminal.TerminalTransactionResponseModel>(transaction.TransactionResponse)
            };
            Assert.Contains("100.00", Html("EbtBalance", model));
        }

        [Fact]
        public void CardPaymentReceiptIsPrintedOnRequest()
        {
            OrderTests.Licensed(() =>
            {
                var order = OrderTests.AddItems(OrderTests.NewOrder(station), OrderTests.Item("Card item", 12.50m, 1));
                // A card payment (TenderType 2) for the 12.50 total. The order id is then found
                // through its RedisKey.
                Ok(Run("Orders.OrderTransaction", "Pay", new { RedisId = (string)order["RedisId"], TenderType = 2, TerminalTenderType = 0, TransType = 1, Amount = 12.50m }));
                string key = (string)order["RedisId"];
                string orderId = MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne().Id;
                var sale = MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == orderId).ToOne();
                // Pay can already have printed, so before is the job count at that point and the
                // requested receipt is the next job.
                int before = standIn.WaitForJobs(1).Length;
                var printed = Ok(Run("Orders.OrderTransaction", "Print", new { Order = new { Id = orderId, StationId = station }, OrderTransaction = new { sale.Id } }));
                AssertPrinted(standIn.WaitForJobs(before + 1)[before]);
                var html = Html("CreditCardReceipt", printed["Data"].ToObject<OrderModel>());
                Assert.Contains("12.50", html);
                // The stored sale's AuthCode must appear in the card receipt.
                Assert.Contains(sale.AuthCode, html);
            });
        }

        [Fact]
        public void OrderCreditPrintPrintsThePaymentReceipt()
        {
            // The order id has no row; the receipt is printed from the body's order and
            // transaction alone.
            var body = new { Order = new { Id = Unique("C"), StationId = station, OperatorName = "Ann" }, OrderTransaction = new { TenderType = 1, TransType = 1, Amount = 15.75m, ApproveAmount = 15.75m } };
            Ok(Run("Orders.OrderCredit", "Print", body));
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
        }

        [Fact]
        public void PaidOrderCreditPrintsItsReceiptWhenTheSettingAsksNoConfirm()
        {
            OrderTests.Licensed(() =>
            {
                // Added to the list Licensed swapped in, so the setting is gone after the test.
                // With it at 0, OrderCredit Pay prints exactly one receipt.
                telviRo.Repository.GlobalCache.ParameterCache.Parameters.Add(new SettingParameters { Key = "ReceiptPrintConfirm", Value = "0" });
                var order = OrderTests.AddItems(OrderTests.NewOrder(station), OrderTests.Item("Credit item", 4.00m, 1));
                Ok(Run("Orders.OrderCredit", "Pay", new { RedisId = (string)order["RedisId"], StationId = station, TenderType = 1, TransType = 1, Amount = 4.00m }));
                AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            });
        }

        [Fact]
        public void ClockOutPrintsTheTimeClockReceipt()
        {
            var user = Insert(new Users { Name = Unique("Clerk") });
            // The token is stored as the user's access token and sent with both timesheet calls.
            string token = JWT_Token.CreateToken(new TokenInfoModel { UserID = user.Id });
            Insert(new UserAccessTokens { Token = token, TokenableId = user.Id });
            var clockIn = Ok(Run("Board.Timesheet", "ClockIn", null, token: token));
            // ClockOut takes the ClockIn row's Id as parameters and prints one receipt, which must
            // show the user and the total hours in bold.
            var clockOut = Ok(Run("Board.Timesheet", "ClockOut", null, (string)clockIn["Data"]["Id"], token));
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            var timesheet = clockOut["Data"].ToObject<BoardTimesheets>();
            Assert.NotNull(timesheet.ClockOut);
            var html = Html("TimeClockReceipt", new OrderModel { Order = new OrderListModel(), Timesheets = timesheet });
            Assert.Contains(user.Name, html);
            Assert.Contains("<b>" + timesheet.TotalHours + "</b>", html);
        }

        [Fact]
        public void LotteryPrintPrintsTheTicketsOutReceipt()
        {
            // A lottery print from a total and quantity alone; 35.00 must appear in the TicketsOut
            // view.
            var body = new { Order = new { StationId = station }, LotteryTransactions = new { Total = 35.00m, Quantity = 7 } };
            var printed = Ok(Run("Lottery.LotteryTransaction", "Print", body));
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            Assert.Contains("35.00", Html("TicketsOut", printed["Data"].ToObject<OrderModel>()));
        }

        [Fact]
        public void PayBulkPaysEachOrderAndPrintsTheMergeReceipt()
        {
            OrderTests.Licensed(() =>
            {
                var first = OrderTests.AddItems(OrderTests.NewOrder(station), OrderTests.Item("Bulk A", 3.00m, 1));
                var second = OrderTests.AddItems(OrderTests.NewOrder(station), OrderTests.Item("Bulk B", 4.00m, 1));
                // Orders of 3 and 4 are paid in one PayBulk call that shares the OrderId "merge",
                // each with its own RedisId and amount.
                var pays = new[] { first, second }.Select(o => new { RedisId = (string)o["RedisId"], OrderId = "merge", StationId = station, TenderType = 1, TransType = 1, Amount = (decimal)o["Order"]["Total"] });
                Ok(Run("Orders.OrderTransaction", "PayBulk", pays.ToArray()));
                foreach (var order in new[] { first, second })
                {
                    string key = (string)order["RedisId"];
                    Assert.Equal(1, MySqlORM.DB.Select<OrderLists>().Where(o => o.RedisKey == key).ToOne().PaymentStatus);
                }
                // Each order's own receipt, then the merge receipt.
                var jobs = standIn.WaitForJobs(3);
                // The exact count of 3 also rules out any extra job once the three have arrived.
                Assert.Equal(3, jobs.Length);
                foreach (var job in jobs) AssertPrinted(job);
            });
        }
    }
}
