/*
 * Tests the jobs that reach other servers: SMS and e-mail through the platform, receipt and
 * purchase-order mail through the store's SMTP server, and the order sync that drains the Redis
 * set OrderLists. WithPlatform points the config file and SharedCache at a StandInPlatform that
 * records each request it receives. WithSmtp installs an e-mail setting and caches aimed at a
 * StandInSmtpServer on 127.0.0.1. Both helpers save what they change and restore it in a finally
 * block, so a failing assertion still hands the next test the original state. Rows a test inserts
 * are removed the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using MimeKit;
using Newtonsoft.Json.Linq;
using Platform;
using SmtpServer;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using telviRo.ShareData;
using Xunit;

namespace Server.Tests
{
    // Jobs that reach other servers: the platform (SMS, e-mail, order sync) and the store's SMTP server, here the stand-ins.
    [Collection("Server")]
    public class MessageTests
    {
        // What the start does: a config.ini of its own (here the test's plus these keys) and the platform settings from it.
        private static void WithPlatform(StandInPlatform platform, Action action)
        {
            // These four values are saved first so the finally block can restore them exactly.
            string configPath = INIFileHelper.FilePath, url = SharedCache.PlatformMessageUrl, id = SharedCache.PlatformStoreId, mid = SharedCache.PlatformStoreMid;
            string temp = Path.Combine(Path.GetTempPath(), $"message-tests-{Guid.NewGuid():N}.ini");
            // The real config is copied, not edited. Every key below goes into the temporary copy,
            // and the Guid in its name keeps runs apart.
            File.Copy(configPath, temp);
            try
            {
                INIFileHelper.FilePath = temp;
                // Both the Message and OrderSync addresses point at platform.Url. Token, store id
                // and store mid get fixed values that the tests expect in headers and in sync
                // bodies.
                foreach (var (section, key, value) in new[] { ("REMOTESERVER", "Message", platform.Url), ("REMOTESERVER", "OrderSync", platform.Url), ("SETTING", "CloudToken", "token-7"), ("SETTING", "StoreId", "store-7"), ("SETTING", "StoreMid", "mid-7") })
                    INIFileHelper.IniWriteValue(section, key, value);
                // Only these three values go into SharedCache, read back from the file just
                // written. The token and the sync address are only written to the file.
                SharedCache.PlatformMessageUrl = INIFileHelper.IniReadValue("REMOTESERVER", "Message");
                SharedCache.PlatformStoreId = INIFileHelper.IniReadValue("SETTING", "StoreId");
                SharedCache.PlatformStoreMid = INIFileHelper.IniReadValue("SETTING", "StoreMid");
                action();
            }
            finally
            {
                INIFileHelper.FilePath = configPath;
                SharedCache.PlatformMessageUrl = url;
                SharedCache.PlatformStoreId = id;
                SharedCache.PlatformStoreMid = mid;
                File.Delete(temp);
            }
        }

        // The store's e-mail setting pointing at the SMTP stand-in, and the caches the licensed start fills (store information, parameters).
        private static void WithSmtp(Action<StandInSmtpServer> action)
        {
            // Both caches are saved before the receiver starts, because the finally block puts
            // them back.
            var store = StoreCache.StoreInformation;
            var parameters = ParameterCache.Parameters;
            using var smtp = new StandInSmtpServer(Path.Combine(Path.GetTempPath(), $"message-tests-smtp-{Guid.NewGuid():N}"));
            var setting = new SettingEmail { Id = Guid.NewGuid().ToString("N"), Name = "Test Store", Sender = "store@example.com", Smtp = "127.0.0.1", Port = smtp.Port, Username = "store", Password = "secret" };
            // Every other e-mail setting row is deleted first, so the inserted one is the only row
            // left.
            MySqlORM.DB.Delete<SettingEmail>().Where(s => s.Id != setting.Id).ExecuteAffrows();
            MySqlORM.DB.Insert(setting).ExecuteAffrows();
            try
            {
                // The store name Test Store is what the receipt mail later carries as its subject.
                StoreCache.StoreInformation = new StoreInformationModel { Name = "Test Store", Address = "1 Main St", Phone = "555-0100" };
                ParameterCache.Parameters = MySqlORM.DB.Select<SettingParameters>().ToList();
                action(smtp);
            }
            finally
            {
                StoreCache.StoreInformation = store;
                ParameterCache.Parameters = parameters;
                MySqlORM.DB.Delete<SettingEmail>().Where(s => s.Id == setting.Id).ExecuteAffrows();
                Directory.Delete(smtp.Folder, true);
            }
        }

        [Fact]
        public void SmsAndEmailReachThePlatformWithTheStoreHeaders()
        {
            using var platform = new StandInPlatform();
            WithPlatform(platform, () =>
            {
                string sms = "{\"phone\":\"5550100\",\"message\":\"Your order is ready\"}";
                string email = "{\"email\":\"ann@example.com\",\"subject\":\"Hello\",\"message\":\"Thanks\"}";
                // The SMS and e-mail bodies are sent as raw JSON strings, so they can be compared
                // byte for byte with what the platform receives.
                var smsAnswer = ServerFixture.Call("Message.ClientMessage", "SMS", sms);
                var emailAnswer = ServerFixture.Call("Message.ClientMessage", "Email", email);

                Assert.Equal(0, (int)smsAnswer["Code"]);
                Assert.Equal(0, (int)emailAnswer["Code"]);
                // The SMS answer's Data is the platform's reply as a JSON string, parsed here to
                // read its success flag.
                Assert.True((bool)JObject.Parse((string)smsAnswer["Data"])["success"]);
                foreach (var (path, body) in new[] { ("/sms", sms), ("/email", email) })
                {
                    // Each body must arrive unchanged as a POST on its own path, with the store id
                    // and token from WithPlatform in the m-store-id and m-api-token headers. The
                    // NotNull check treats null as no request within 5000 ms.
                    var request = platform.WaitForRequest(path, 5000);
                    Assert.NotNull(request);
                    Assert.Equal("POST", request.Method);
                    Assert.Equal("store-7", request.Headers["m-store-id"]);
                    Assert.Equal("token-7", request.Headers["m-api-token"]);
                    Assert.Equal(body, request.Body);
                }
            });
        }

        [Fact]
        public void ReceiptEmailReachesTheSmtpServerWithThePicture()
        {
            // The compiled Receipt view, as the start compiles the views when licensed.
            new PrinterService().InitReceipt();
            string compiled = Path.Combine(AppContext.BaseDirectory, "View", "Receipt");
            // The compiled view can appear after InitReceipt returns, so the file is polled every
            // 100 ms, up to 600 times, about a minute.
            for (int i = 0; i < 600 && !File.Exists(compiled); i++) Thread.Sleep(100);
            Assert.True(File.Exists(compiled));

            // Fresh ids for the chain the Email job follows from the station: station, its receipt
            // printer, that printer's template, and the template's Receipt module.
            string templateId = Guid.NewGuid().ToString("N"), printerId = Guid.NewGuid().ToString("N"), stationId = Guid.NewGuid().ToString("N"), moduleId = Guid.NewGuid().ToString("N");
            MySqlORM.DB.Insert(new DevicePrintersTemplates { Id = templateId, Title = "Receipt" }).ExecuteAffrows();
            MySqlORM.DB.Insert(new DevicePrintersTemplatesModules { Id = moduleId, TemplateId = templateId, Key = "1", Module = "Receipt", Copy = 1 }).ExecuteAffrows();
            MySqlORM.DB.Insert(new DevicePrinters { Id = printerId, Title = "Front", ComType = 2, Ip = "127.0.0.1", PaperSize = 400, TemplateId = templateId }).ExecuteAffrows();
            MySqlORM.DB.Insert(new SettingStations { Id = stationId, Name = "Station 1", ReceiptPrinter = printerId }).ExecuteAffrows();
            try
            {
                WithSmtp(smtp =>
                {
                    var order = new { Order = new { Id = "900000000000000001", Customer = new { Name = "Ann", Email = "ann@example.com" }, Items = new[] { new { Name = "Cola", Quantity = 1, Price = 2.5m } } } };
                    var answer = ServerFixture.Call("Orders.OrderList", "Email", order, stationId: stationId);
                    Assert.Equal(0, (int)answer["Code"]);

                    var messages = smtp.WaitForMessages(1);
                    Assert.Single(messages);
                    var message = MimeMessage.Load(messages[0]);
                    // The subject is the store name from StoreCache, the recipient is the
                    // customer's e-mail, and the single attachment is Receipt.png.
                    Assert.Equal("Test Store", message.Subject);
                    Assert.Equal("ann@example.com", message.To.Mailboxes.Single().Address);
                    var picture = (MimePart)message.Attachments.Single();
                    Assert.Equal("Receipt.png", picture.FileName);
                    using var content = new MemoryStream();
                    picture.Content.DecodeTo(content);
                    // The decoded attachment must start with the PNG signature bytes.
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, content.ToArray().Take(4).ToArray());
                });
            }
            finally
            {
                // Rows are deleted in reverse order of insertion, station first and template last.
                MySqlORM.DB.Delete<SettingStations>().Where(s => s.Id == stationId).ExecuteAffrows();
                MySqlORM.DB.Delete<DevicePrinters>().Where(p => p.Id == printerId).ExecuteAffrows();
                MySqlORM.DB.Delete<DevicePrintersTemplatesModules>().Where(m => m.Id == moduleId).ExecuteAffrows();
                MySqlORM.DB.Delete<DevicePrintersTemplates>().Where(t => t.Id == templateId).ExecuteAffrows();
            }
        }

        [Fact]
        public void PurchaseOrderIsMailedWithItsSheetAndSkippedWithoutMail()
        {
            // Supplier and shipping details are stored as JSON text on the order row. They provide
            // the mail's recipient and the addresses on the sheet.
            string supplier = "{\"Name\":\"Acme Supply\",\"Email\":\"orders@acme.example\",\"Contact\":\"Bob\",\"Street\":\"2 Side St\",\"City\":\"Town\",\"State\":\"NY\",\"Zipcode\":\"10001\",\"Phone\":\"555-0199\"}";
            string shipping = "{\"Contact\":\"Carol\",\"Street\":\"1 Main St\",\"City\":\"Town\"}";
            string sentId = Guid.NewGuid().ToString("N"), skippedId = Guid.NewGuid().ToString("N");
            foreach (var id in new[] { sentId, skippedId })
            {
                MySqlORM.DB.Insert(new PurchaseOrderLists { Id = id, ReferenceId = "PO-" + id, SupplierName = "Acme Supply", ShippingName = "Test Store", SupplierDetail = supplier, ShippingDetail = shipping, Status = 0, CreatedAt = DateTime.Now }).ExecuteAffrows();
                MySqlORM.DB.Insert(new PurchaseOrderItems { Id = Guid.NewGuid().ToString("N"), OrderId = id, ItemId = "item-1", ItemName = "Cola", Sku = "SKU-1", Quantity = 12, Unit = "Case" }).ExecuteAffrows();
            }
            // The sheet path is relative and uses today's date in yyyyMMdd form, the folder where
            // the job's sheet is expected.
            string Sheet(string id) => Path.Combine($"Purchase/{DateTime.Now:yyyyMMdd}", $"PO-{id}.xlsx");
            try
            {
                WithSmtp(smtp =>
                {
                    var sent = ServerFixture.Call("Purchase.OrderList", "SendOrder", new { Id = sentId, SupplierDetail = supplier });
                    Assert.Equal(0, (int)sent["Code"]);
                    var messages = smtp.WaitForMessages(1);
                    Assert.Single(messages);
                    var message = MimeMessage.Load(messages[0]);
                    Assert.Equal("Purchase Order", message.Subject);
                    Assert.Equal("orders@acme.example", message.To.Mailboxes.Single().Address);
                    var attachment = (MimePart)message.Attachments.Single();
                    Assert.Equal($"PO-{sentId}.xlsx", attachment.FileName);
                    using (var content = new MemoryStream())
                    {
                        attachment.Content.DecodeTo(content);
                        content.Position = 0;
                        using var workbook = new XLWorkbook(content);
                        // On the Purchase Order worksheet, B3 holds the reference, B7 and E7 the
                        // supplier and shipping streets, and B16 the first item's name.
                        var sheet = workbook.Worksheet("Purchase Order");
                        Assert.Equal("PO-" + sentId, sheet.Cell("B3").GetString());
                        Assert.Equal("Cola", sheet.Cell("B16").GetString());
                        Assert.Equal(new[] { "2 Side St", "1 Main St" }, new[] { sheet.Cell("B7").GetString(), sheet.Cell("E7").GetString() });
                    }
                    // Sending marks the order with IsSended 1.
                    Assert.Equal(1, MySqlORM.DB.Select<PurchaseOrderLists>().Where(p => p.Id == sentId).ToOne().IsSended);

                    var skipped = ServerFixture.Call("Purchase.OrderList", "SendSkip", new { Id = skippedId, SupplierDetail = supplier });
                    Assert.Equal(0, (int)skipped["Code"]);
                    // SendSkip still writes the sheet. After a half-second pause the receiver must
                    // still hold just the first message, so no second mail went out.
                    Assert.True(File.Exists(Sheet(skippedId)));
                    Thread.Sleep(500);
                    Assert.Single(smtp.Messages);
                });
            }
            finally
            {
                foreach (var id in new[] { sentId, skippedId })
                {
                    MySqlORM.DB.Delete<PurchaseOrderItems>().Where(i => i.OrderId == id).ExecuteAffrows();
                    MySqlORM.DB.Delete<PurchaseOrderLists>().Where(p => p.Id == id).ExecuteAffrows();
                    File.Delete(Sheet(id));
                }
            }
        }

        // Runs the sync the start runs every minute over the orders queued in Redis set OrderLists, and returns the set afterwards.
        private static string[] SyncQueuedOrder(StandInPlatform platform, string orderId)
        {
            try
            {
                string[] left = null;
                WithPlatform(platform, () =>
                {
                    // The first sync post is awaited for up to 10 seconds.
                    new InitialRepository().StartAutoSync(true);
                    var request = platform.WaitForRequest("/api/v1/sync/order", 10000);
                    Assert.NotNull(request);
                    // The body must carry the store id and mid from WithPlatform and list the
                    // queued order in OrderList.
                    var body = JObject.Parse(request.Body);
                    Assert.Equal("store-7", (string)body["StoreId"]);
                    Assert.Equal("mid-7", (string)body["StoreMid"]);
                    Assert.Contains(orderId, body["OrderList"].Select(o => (string)o["Id"]));
                    // After a success the set is polled up to 50 times at 100 ms until it
                    // disappears. After a refusal a fixed second passes instead, so a set that is
                    // kept is not one still being processed.
                    for (int i = 0; i < 50 && platform.Success && CSRedisORM.DB_SYNC.Exists("OrderLists"); i++) Thread.Sleep(100);
                    if (!platform.Success) Thread.Sleep(1000);
                    left = CSRedisORM.DB_SYNC.SMembers("OrderLists");
                });
                return left;
            }
            finally
            {
                // Deleting the set whatever happens gives the next sync test an empty queue.
                CSRedisORM.DB_SYNC.Del("OrderLists");
            }
        }

        [Fact]
        public void CashPaidOrderIsSyncedAndTheSetCleared()
        {
            using var platform = new StandInPlatform();
            OrderTests.Licensed(() =>
            {
                // The set is cleared, so the order paid below is expected to be what OrderList
                // carries.
                CSRedisORM.DB_SYNC.Del("OrderLists");
                var paid = OrderTests.PaidOrder(OrderTests.NewStation(), OrderTests.Item("Tea", 3m, 1));
                // A successful sync leaves no members in the set.
                Assert.Empty(SyncQueuedOrder(platform, (string)paid["Order"]["Id"]));
            });
        }

        [Fact]
        public void OrderSyncKeepsTheSetWhenThePlatformSaysNo()
        {
            using var platform = new StandInPlatform { Success = false };
            string orderId = "900000000000000012";
            MySqlORM.DB.Insert(new OrderLists { Id = orderId, Subtotal = 10m, Tax = 0.8m, Total = 10.8m, TotalPaid = 10.8m, PaymentStatus = 1, Status = 1 }).ExecuteAffrows();
            CSRedisORM.DB_SYNC.Del("OrderLists");
            // The order row and its queue entry are made by hand, giving the sync exactly this id
            // to send.
            CSRedisORM.DB_SYNC.SAdd("OrderLists", orderId);
            // A refused sync must leave the id in the set.
            try { Assert.Equal(new[] { orderId }, SyncQueuedOrder(platform, orderId)); }
            finally { MySqlORM.DB.Delete<OrderLists>().Where(o => o.Id == orderId).ExecuteAffrows(); }
        }
    }
}
