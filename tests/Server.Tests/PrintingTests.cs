/*
 * Checks each print path the server offers: order receipts, reprint, void, kitchen ticket, item
 * label, refund, batch report, shift report, payout and safe drop, printer test, template copy
 * count, preview and missing or dead printers. Each test calls CoreFactory as a station would,
 * then reads the ESC/POS jobs the StandInPrinter saves. It checks that the raster decodes to a
 * 576-wide image with ink, that the job has the expected number of copies, and often that the view
 * renders given values from the returned data. The constructor inserts a one-copy template and a
 * receipt printer used as both the station's receipt and label printer. Views are compiled once
 * before the first test. Order tests swap ParameterCache.Parameters for an empty list and restore
 * it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReceiptPrinter;
using SkiaSharp;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Core;
using telviRo.Entity;
using telviRo.Model;
using telviRo.RazorTemplate;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using Xunit;

namespace Server.Tests
{
    // Every job that prints, through CoreFactory, to a stand-in network printer (ComType 2 = NetPrinter in PrinterService).
    [Collection("Server")]
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// Static, so the three-minute compile wait runs once per process for this class.
        /// </summary>
        private static bool viewsCompiled;
        private readonly StandInPrinter standIn;
        private readonly string templateId;
        private readonly DevicePrinters printer;
        private readonly string station;

        public PrintingTests()
        {
            // Each instance gets its own temp folder and listener, so Jobs only holds this test's
            // output.
            standIn = new StandInPrinter(Path.Combine(Path.GetTempPath(), "printing-tests-" + Guid.NewGuid().ToString("N")));
            templateId = Template(1);
            printer = Printer((sbyte)PrinterEnum.PrinterType.ReceiptPrinter, standIn.Port, templateId);
            // The same printer is set as both receipt and label printer, so label jobs land on the
            // one listener too.
            station = Insert(new SettingStations { Name = Unique("Lane"), Status = 1, ReceiptPrinter = printer.Id, LabelPrinter = printer.Id }).Id;
            if (!viewsCompiled) CompileViews();
        }

        public void Dispose() => standIn.Dispose();

        // What CacheService does after its licence line: InitReceipt compiles View/*.cshtml in the background.
        private static void CompileViews()
        {
            // Backdated by one second, so an output written within a second before InitReceipt
            // still counts as fresh.
            var start = DateTime.Now.AddSeconds(-1);
            string views = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "View");
            new PrinterService().InitReceipt();
            var deadline = DateTime.Now.AddMinutes(3);
            // v[..^7] strips ".cshtml", so "Receipt.cshtml" is checked against "Receipt". The loop
            // polls every 200 ms until every output is at least as new as start, and asserts once
            // the deadline passes.
            while (Directory.GetFiles(views, "*.cshtml").Any(v => !File.Exists(v[..^7]) || File.GetLastWriteTime(v[..^7]) < start))
            {
                Assert.True(DateTime.Now < deadline, "views not compiled");
                System.Threading.Thread.Sleep(200);
            }
            viewsCompiled = true;
        }

        /// <summary>
        /// Eight GUID hex characters keep names distinct across runs against the same database.
        /// </summary>
        private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        private static T Insert<T>(T row) where T : class => MySqlORM.DB.GetRepository<T>().InsertOrUpdate(row);

        /// <summary>
        /// Writes one module per TemplateKey with the given copy count. A count of 2 lets
        /// TemplateCopyCountPrintsThatManyCopiesInOneJob expect two copies in one job.
        /// </summary>
        private static string Template(byte copy)
        {
            string id = Insert(new DevicePrintersTemplates { Title = Unique("Template") }).Id;
            foreach (PrinterEnum.TemplateKey key in Enum.GetValues(typeof(PrinterEnum.TemplateKey)))
                Insert(new DevicePrintersTemplatesModules { TemplateId = id, Key = ((int)key).ToString(), Module = key.ToString(), Copy = copy });
            return id;
        }

        /// <summary>
        /// ComType 2 with loopback and the given port aims the printer at a local listener. The
        /// preview argument becomes IsPreview, which the preview test sets to 1.
        /// </summary>
        private static DevicePrinters Printer(sbyte type, int port, string template, sbyte preview = 0) => Insert(new DevicePrinters
        {
            Title = Unique("Printer"), Type = type, ComType = 2, Ip = "127.0.0.1", Port = port, PaperSize = 576, IsPreview = preview, TemplateId = template, Status = 1
        });

        // A send is passed as the server's session passes one: CoreFactory hands it to SetSocketSendMSG (OrderRefund has one).
        private static JObject Run(string key, string method, object body, string stationId, string token = null)
        {
            // A string body passes through unchanged, which the void and shift tests rely on. A
            // null body stays null and anything else becomes JSON.
            var request = new RequestModel { Key = key, Method = method, Body = body == null ? null : body as string ?? JsonConvert.SerializeObject(body), StationId = stationId, ShiftId = "print-shift", Token = token };
            return JObject.Parse(new CoreFactory().Run(request, message => 0).Body);
        }

        // The order jobs read the parameters CacheService fills (an empty list here).
        private static void Licensed(Action test)
        {
            var parameters = ParameterCache.Parameters;
            ParameterCache.Parameters = new List<SettingParameters>();
            // The finally restores the previous list even when the test throws, so later tests see
            // the cache unchanged.
            try { test(); } finally { ParameterCache.Parameters = parameters; }
        }

        private JObject PaidOrder(decimal price)
        {
            // Create makes an order on the station. AddItem then adds two sodas to it by its
            // RedisId.
            var order = (JObject)Run("Orders.OrderList", "Create", null, station)["Data"];
            var item = new { Name = "Soda", Price = price, Quantity = 2, ItemType = 0, IsDiscountable = 1 };
            order = (JObject)Run("Orders.OrderList", "AddItem", new { RedisId = (string)order["RedisId"], Order = new { Items = new[] { item } } }, station)["Data"];
            // Pays cash, TenderType 1, for quantity times price, so 3.25 pays 6.50.
            var paid = Run("Orders.OrderTransaction", "Pay", new { RedisId = (string)order["RedisId"], TenderType = 1, TransType = 1, Amount = price * 2 }, station);
            Ok(paid);
            // Returns the payment's Data, which holds the order and its RedisId for the tests that
            // follow.
            return (JObject)paid["Data"];
        }

        private static JObject Ok(JObject response)
        {
            Assert.True((int)response["Code"] == 0, (string)response["Message"]);
            return response;
        }

        private static string User()
        {
            var user = Insert(new Users { Name = Unique("Cashier") });
            // The token is also stored in UserAccessTokens so the calls that carry it are
            // accepted.
            string token = JWT_Token.CreateToken(new TokenInfoModel { UserID = user.Id });
            Insert(new UserAccessTokens { Token = token, TokenableId = user.Id });
            return token;
        }

        // The job's raster decodes to a PNG of the paper's width with both ink and paper on it.
        private static void AssertPrinted(string job, int copies = 1, int width = 576)
        {
            byte[] data = File.ReadAllBytes(job);
            var png = EscPosRaster.ToPng(data);
            Assert.NotNull(png);
            using var image = SKBitmap.Decode(png);
            Assert.Equal(width, image.Width);
            int ink = 0;
            // Reads every second pixel each way, about a quarter of the image. A 576 x 1000 raster
            // gives 144,000 samples, and the dark count must lie between 50 and 72,000, half of
            // them.
            for (int y = 0; y < image.Height; y += 2)
                for (int x = 0; x < image.Width; x += 2)
                    if (image.GetPixel(x, y).Red < 128) ink++;
            Assert.InRange(ink, 50, image.Width * image.Height / 8);
            // ESC @ (0x1B 0x40) is the ESC/POS initialize command, expected once per copy. The
            // range stops one byte short, so data[i + 1] stays inside the array.
            Assert.Equal(copies, Enumerable.Range(0, data.Length - 1).Count(i => data[i] == 0x1B && data[i + 1] == 0x40));
        }

        // The HTML the view makes of the model, rendered as TemplateService renders it for the image.
        private static string Html(string view, object model)
        {
            var service = new TemplateService(model);
            service.SetPageSize(576);
            service.SetTemplate(view);
            // GetTemplate is non-public, so reflection calls it after the page size and view are
            // set.
            return (string)typeof(TemplateService).GetMethod("GetTemplate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }

        [Fact]
        public void PaidOrderPrintsItsReceiptAndReprintPrintsItAgain()
        {
            Licensed(() =>
            {
                var paid = PaidOrder(3.25m);
                AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));

                // The reprint sends no order in its body, and must still return the order just
                // paid.
                var reprint = Run("Orders.OrderList", "Print", null, station);
                Ok(reprint);
                AssertPrinted(standIn.WaitForJobs(2)[1]);
                var model = reprint["Data"].ToObject<OrderModel>();
                Assert.Equal((string)paid["Order"]["Id"], model.Order.Id);
                // Two sodas at 3.25 give the bold total 6.50.
                Assert.Contains("<b>6.50</b>", Html("Receipt", model));
            });
        }

        [Fact]
        public void VoidedPaymentPrintsAVoidReceipt()
        {
            Licensed(() =>
            {
                var paid = PaidOrder(4.00m);
                // The sale's receipt is waited for first, so the void's receipt is the second job.
                standIn.WaitForJobs(1);
                string orderId = (string)paid["Order"]["Id"];
                var payment = MySqlORM.DB.Select<Transactions>().Where(t => t.OrderId == orderId).ToOne();
                // The stored payment row is sent back as the body, with StationId and RedisId
                // merged in. It is passed as a string so Run sends it without serializing it
                // again.
                var body = JObject.FromObject(payment);
                body.Merge(JObject.FromObject(new { StationId = station, RedisId = (string)paid["RedisId"] }));
                var voided = Run("Orders.OrderTransaction", "Void", body.ToString(), station);
                Ok(voided);
                AssertPrinted(standIn.WaitForJobs(2)[1]);
            });
        }

        [Fact]
        public void SendToKitchenPrintsATicketOnTheItemsKitchenPrinter()
        {
            // A second listener in a subfolder stands for the kitchen printer, and the using
            // statement closes it when the test ends.
            using var kitchen = new StandInPrinter(Path.Combine(standIn.Folder, "kitchen"));
            var kitchenPrinter = Printer((sbyte)PrinterEnum.PrinterType.KitchenPrinter, kitchen.Port, templateId);
            try
            {
                string itemId = Guid.NewGuid().ToString("N");
                // The item-to-printer row routes this item id to the kitchen printer. The item id
                // is a fresh GUID with no menu item behind it.
                Insert(new MenuItemToPrinters { ItemId = itemId, PrinterId = kitchenPrinter.Id });
                var order = new { Order = new { Id = Unique("K"), Items = new[] { new { ItemId = itemId, Name = "Burger", Quantity = 3, Price = 5m } } } };
                Ok(Run("Orders.OrderList", "SendToKitchen", order, station));
                AssertPrinted(Assert.Single(kitchen.WaitForJobs(1)));
                // The ticket must go only to the kitchen printer, not to the station's receipt
                // printer.
                Assert.Empty(standIn.Jobs);
            }
            finally
            {
                // The kitchen printer row is deleted even when an assertion fails.
                MySqlORM.DB.Delete<DevicePrinters>().Where(p => p.Id == kitchenPrinter.Id).ExecuteAffrows();
            }
        }

        [Fact]
        public void ItemLabelPrintsOnTheLabelPrinterWithThePrice()
        {
            var item = Insert(new MenuItems { Name = Unique("Cheese"), Status = 1 });
            var body = new { MenuItems = new { item.Id }, MenuItemSkus = new[] { new { Barcode = "012345678905", SkuPrice = 7.25m, SkuName = "500 g" } } };
            var printed = Run("Menu.MenuItem", "PrintLabel", body, station);
            Ok(printed);
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            var html = Html("ItemLabelPrint", printed["Data"].ToObject<MenuItemPrintLabelModel>());
            Assert.Contains("7.25", html);
            // The label HTML must carry the SKU price and an inline PNG image.
            Assert.Contains("data:image/png;base64,", html);
        }

        [Fact]
        public void RefundReceiptIsPrinted()
        {
            var body = new
            {
                Order = new { OperatorName = "Ann" },
                RefundTransaction = new { TenderType = 1, TransType = 2, Amount = 2.75m, ApproveAmount = 2.75m },
                Items = new[] { new { Name = "Milk", Quantity = 1, Price = 2.75m, Amount = 2.75m } }
            };
            // The refund receipt is printed from the request body alone, with no order row.
            Ok(Run("Orders.OrderRefund", "Print", body, station));
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
        }

        [Fact]
        public void BatchReportIsPrinted()
        {
            var body = new
            {
                OrderCloseBatchModel = new
                {
                    StationId = station, TerminalName = "PAX",
                    OrderBatches = new { Id = Unique("B"), TerminalId = "T1", Amount = 42.50m, CDP = 1.50m, Transaction = 3 },
                    Transactions = new object[0]
                }
            };
            var printed = Run("Terminals.TerminalBatch", "Print", body, station);
            Ok(printed);
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            var html = Html("ClosingPeriodStatement", printed["Data"].ToObject<OrderModel>());
            // The view must show 41.00, which is the 42.50 amount less the 1.50 CDP, and the 42.50
            // itself.
            Assert.Contains("41.00", html);
            Assert.Contains("42.50", html);
        }

        [Fact]
        public void ShiftReportIsPrinted()
        {
            string token = User();
            // GetToken yields the user id, which is stored as the shift's operator.
            string userId = JWT_Token.GetToken(token);
            var shift = Insert(new BoardShiftLists { StationId = station, OperatorId = userId, AuditTotal = 88.80m, Status = 1 });
            // The body is the bare shift id string, which Run passes through unchanged.
            var printed = Run("Board.Shift", "Print", shift.Id, station, token);
            Ok(printed);
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            Assert.Contains("88.80", Html("CloseShiftReceipt", printed["Data"].ToObject<OrderModel>()));
        }

        [Fact]
        public void CashPayoutAndSafeDropPrintTheirReceipts()
        {
            string token = User();
            // Payout and drop are created in turn, and each must add its own job, the second at
            // index 1.
            var payout = Run("Board.ShiftTransaction", "Create", new { Type = (int)ShiftTransactionType.CashPayout, Amount = 20m, Payto = "Milk man" }, station, token);
            Ok(payout);
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)));
            var drop = Run("Board.ShiftTransaction", "Create", new { Type = (int)ShiftTransactionType.SafeDrop, Amount = 100m }, station, token);
            Ok(drop);
            AssertPrinted(standIn.WaitForJobs(2)[1]);
        }

        [Fact]
        public void PrintTestPrintsOnTheChosenPrinter()
        {
            Ok(Run("Devices.Printer", "PrintTest", new { printer.Id }, station));
            // The test page rasterizes at 512 wide, unlike the 576 of the other jobs.
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)), width: 512);
        }

        [Fact]
        public void TemplateCopyCountPrintsThatManyCopiesInOneJob()
        {
            // A second printer on the same port uses a two-copy template, so its job lands on the
            // same listener.
            var twice = Printer((sbyte)PrinterEnum.PrinterType.ReceiptPrinter, standIn.Port, Template(2));
            string lane = Insert(new SettingStations { Name = Unique("Lane"), Status = 1, ReceiptPrinter = twice.Id }).Id;
            var body = new { OrderCloseBatchModel = new { StationId = lane, OrderBatches = new { Id = Unique("B"), Amount = 1m }, Transactions = new object[0] } };
            Run("Terminals.TerminalBatch", "Print", body, lane);
            // One job that holds two initialize commands shows both copies were sent together.
            AssertPrinted(Assert.Single(standIn.WaitForJobs(1)), 2);
        }

        [Fact]
        public void PreviewPrinterReturnsTheImageAndSendsNothing()
        {
            var preview = Printer((sbyte)PrinterEnum.PrinterType.ReceiptPrinter, standIn.Port, templateId, preview: 1);
            string lane = Insert(new SettingStations { Name = Unique("Lane"), Status = 1, ReceiptPrinter = preview.Id }).Id;
            var body = new { OrderCloseBatchModel = new { StationId = lane, OrderBatches = new { Id = Unique("B"), Amount = 1m }, Transactions = new object[0] } };
            var printed = Run("Terminals.TerminalBatch", "Print", body, lane);
            // With IsPreview set, the response carries the image as base64 in
            // ReceiptPrintData.Preview.
            using var image = SKBitmap.Decode(Convert.FromBase64String((string)printed["Data"]["ReceiptPrintData"]["Preview"]));
            Assert.Equal(576, image.Width);
            // The wait gives a late job time to arrive before checking that none was sent.
            System.Threading.Thread.Sleep(500);
            Assert.Empty(standIn.Jobs);
        }

        [Fact]
        public void StationWithoutAPrinterSaysSoAndUnreachablePrinterIsLogged()
        {
            string bare = Insert(new SettingStations { Name = Unique("Lane"), Status = 1 }).Id;
            var refund = new { Order = new { OperatorName = "Ann" }, RefundTransaction = new { TenderType = 1 }, Items = new object[0] };
            // A station with no receipt printer still gets a response, whose Data.Message says no
            // printer was found.
            Assert.Equal("Printer Not Found!", (string)Run("Orders.OrderList", "Print", new { Order = new { Id = "none" } }, bare)["Data"]["Message"]);

            int closedPort;
            // The listener is opened and closed at once only to learn a port that is no longer
            // listening.
            using (var gone = new StandInPrinter(Path.Combine(standIn.Folder, "gone"))) closedPort = gone.Port;
            var dead = Printer((sbyte)PrinterEnum.PrinterType.ReceiptPrinter, closedPort, templateId);
            string lane = Insert(new SettingStations { Name = Unique("Lane"), Status = 1, ReceiptPrinter = dead.Id }).Id;
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The log's length before the call marks where new entries begin, or 0 if today's log
            // does not exist yet.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            // The call still succeeds even though the printer cannot be reached.
            Ok(Run("Orders.OrderRefund", "Print", refund, lane));
            // FileShare.ReadWrite lets the log be read while it may still be open for writing.
            // Reading starts at the old length, so only entries from this call are searched for
            // "refused".
            using var reader = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader.Position = before;
            Assert.Contains("refused", new StreamReader(reader).ReadToEnd(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
