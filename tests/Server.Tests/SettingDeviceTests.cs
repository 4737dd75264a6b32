/*
 * These tests cover setting and device keys, including ones that reach the network and static
 * caches. Create asserts success and returns the new Id; ReadRemove reads a record, removes it and
 * confirms it is gone. Keep snapshots a GlobalCache class's writable properties so that tests
 * which change the default tax or parameters can restore them in finally. The network tests listen
 * on loopback port 0 to get a free port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using GlobalCache = telviRo.Repository.GlobalCache;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class SettingDeviceTests
    {
        static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Asserts Code 0 and returns Data.Id. stationId is passed through only when given.
        /// </summary>
        static string Create(string key, object body, string stationId = null)
        {
            var created = ServerFixture.Call(key, "Create", body, stationId: stationId);
            Assert.Equal(0, (int)created["Code"]);
            return (string)created["Data"]["Id"];
        }

        // Read back and remove a record; a second GetOne must fail.
        static JToken ReadRemove(string key, string id)
        {
            var read = ServerFixture.Call(key, "GetOne", parameters: id)["Data"];
            Assert.Equal(0, (int)ServerFixture.Call(key, "Remove", parameters: id)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call(key, "GetOne", parameters: id)["Code"]);
            return read;
        }

        // Every static property of a cache class, put back by the returned action.
        static Action Keep(Type cache)
        {
            // Reads every public writable property as a static value (GetValue(null)) into a
            // (property, value) pair.
            var saved = cache.GetProperties().Where(p => p.CanWrite).Select(p => (p, p.GetValue(null))).ToList();
            // Writes the saved values back. Reference values come back as the same references, so
            // changes made inside those objects are not undone.
            return () => saved.ForEach(s => s.p.SetValue(null, s.Item2));
        }

        [Fact]
        public void SettingRecordsAreKept()
        {
            Assert.Equal("smtp.local", (string)ReadRemove("Setting.Email", Create("Setting.Email", new { Name = Unique("mail"), Smtp = "smtp.local", Port = 25 }))["Smtp"]);
            Assert.Equal("10%", (string)ReadRemove("Setting.Discount", Create("Setting.Discount", new { Name = Unique("ten"), Value = "10%" }))["Value"]);
            Assert.Equal("a.png", (string)ReadRemove("Setting.Images", Create("Setting.Images", new { Title = Unique("logo"), Image = "a.png" }))["Image"]);
            // The format text is stored and returned as plain text.
            Assert.Equal("2PPPPPCCCCC", (string)ReadRemove("Setting.ScaleBarcode", Create("Setting.ScaleBarcode", new { Title = Unique("scale"), Format = "2PPPPPCCCCC", Rule = "price" }))["Format"]);
            Assert.Equal("No refund", (string)ReadRemove("Setting.RefundNote", Create("Setting.RefundNote", new { Note = "No refund" }))["Note"]);
            Assert.Equal("/sale", (string)ReadRemove("Setting.Home", Create("Setting.Home", new { Name = Unique("Sale"), Url = "/sale", Status = 1 }))["Url"]);
            Assert.Equal("void", (string)ReadRemove("Setting.OperationPanel", Create("Setting.OperationPanel", new { SlugKey = "void", Group = "order" }))["SlugKey"]);
        }

        [Fact]
        public void DeviceRecordsAreKept()
        {
            Assert.Equal(9100, (int)ReadRemove("Devices.Printer", Create("Devices.Printer", new { Title = Unique("Kitchen"), Ip = "127.0.0.1", Port = 9100, Status = 1 }))["Port"]);
            string templateId = Guid.NewGuid().ToString("N");
            // The template is created with a client-chosen Id, and the Id that Create returns is
            // ignored.
            Create("Devices.PrinterTemplate", new { Id = templateId, Title = Unique("Receipt"), TemplateModules = new[] { new { Title = "Header" } } });
            // Reading by the test's own templateId shows the server kept the Id it was given.
            Assert.Equal(templateId, (string)ReadRemove("Devices.PrinterTemplate", templateId)["Id"]);
            Assert.Equal("PAX", (string)ReadRemove("Devices.Terminal", Create("Devices.Terminal", new { Manufacturer = "PAX", Ip = "127.0.0.1", CommunicationType = "TCP" }))["Manufacturer"]);
        }

        [Fact]
        public void StationOpensItsOwnCashDrawer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The drawer points at the listener, so the server's connection lands in the task
                // below.
                string drawerId = Create("Devices.CashDrawer", new { Title = Unique("Drawer"), Ip = "127.0.0.1", Port = port });
                // The station's CashDrawer field holds the drawer's Id.
                string stationId = Create("Setting.Station", new { Name = Unique("Till"), CashDrawer = drawerId, Status = 1 });
                // Accepts one connection and reads exactly 5 bytes. It loops because Read may
                // return fewer bytes than asked for.
                Task<byte[]> kick = Task.Run(() =>
                {
                    using var client = listener.AcceptTcpClient();
                    var buffer = new byte[5];
                    int read = 0;
                    while (read < 5) read += client.GetStream().Read(buffer, read, 5 - read);
                    return buffer;
                });

                // Only stationId is given, so the drawer must be found through the station.
                var opened = ServerFixture.Call("Devices.CashDrawer", "OpenDrawer", stationId: stationId);
                Assert.Equal(0, (int)opened["Code"]);
                // kick.Result waits for the reader; the bytes received must match this array
                // exactly.
                Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, kick.Result);
                // A log row must exist whose Stataion equals the station.
                Assert.True(MySqlORM.DB.Select<DeviceCashDrawerLogs>().Where(l => l.Stataion == stationId).Any());

                // An unknown id given as a JSON array parameter must give "Cash Drawer Not Found".
                Assert.Equal("Cash Drawer Not Found", (string)ServerFixture.Call("Devices.CashDrawer", "OpenDrawer", parameters: "[\"none\"]")["Message"]);
                Assert.Equal(drawerId, (string)ReadRemove("Setting.Station", stationId)["CashDrawer"]);
                ReadRemove("Devices.CashDrawer", drawerId);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void HelperTellsAnOpenPortFromAClosedOne()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // While the listener is open, CheckPort must answer Code 0.
                Assert.Equal(0, (int)ServerFixture.Call("Devices.Helper", "CheckPort", new { IP = "127.0.0.1", Port = port, TimeOut = 2000 })["Code"]);
            }
            finally { listener.Stop(); }
            // After Stop, the same port must be reported as "Port Is Closed".
            Assert.Equal("Port Is Closed", (string)ServerFixture.Call("Devices.Helper", "CheckPort", new { IP = "127.0.0.1", Port = port, TimeOut = 2000 })["Message"]);
            // A body without IP must be answered with "IP Address Not Found".
            Assert.Equal("IP Address Not Found", (string)ServerFixture.Call("Devices.Helper", "CheckPort", new { Port = port })["Message"]);
        }

        [Fact]
        public void DefaultTaxMovesToTheNewOrChosenTaxAndTheCacheFollows()
        {
            // Saves the tax cache so that finally can put it back.
            var restore = Keep(typeof(GlobalCache.Tax));
            // Remembers the current default taxes, because the creates below clear them.
            var formerDefaults = MySqlORM.DB.Select<SettingTax>().Where(t => t.IsDefault == 1).ToList();
            string first = null, second = null;
            try
            {
                first = Create("Setting.Tax", new { Name = Unique("State"), Value = 6m, IsDefault = 1, Status = 1 });
                // Creating a tax with IsDefault 1 must update the cache's DefaultTax at once.
                Assert.Equal(first, GlobalCache.Tax.DefaultTax.Id);
                second = Create("Setting.Tax", new { Name = Unique("City"), Value = 2m, IsDefault = 1, Status = 1 });
                // Creating a second default must reset the first one's IsDefault to 0.
                Assert.Equal(0, (int)ServerFixture.Call("Setting.Tax", "GetOne", parameters: first)["Data"]["IsDefault"]);
                Assert.Equal(second, GlobalCache.Tax.DefaultTax.Id);

                // SetDefault takes { Id } as its body and moves the default back to the first tax.
                ServerFixture.Call("Setting.Tax", "SetDefault", new { Id = first });
                Assert.Equal(1, (int)ServerFixture.Call("Setting.Tax", "GetOne", parameters: first)["Data"]["IsDefault"]);
                Assert.Equal(0, (int)ServerFixture.Call("Setting.Tax", "GetOne", parameters: second)["Data"]["IsDefault"]);
                Assert.Equal(first, GlobalCache.Tax.DefaultTax.Id);
            }
            finally
            {
                // Both created taxes are removed first, and only if they were created.
                if (first != null) ServerFixture.Call("Setting.Tax", "Remove", parameters: first);
                if (second != null) ServerFixture.Call("Setting.Tax", "Remove", parameters: second);
                // Former defaults are set back to 1 directly in the database, since the creates
                // cleared them.
                formerDefaults.ForEach(t => MySqlORM.DB.Update<SettingTax>(t.Id).Set(m => m.IsDefault, (sbyte)1).ExecuteAffrows());
                // The cache is restored last, after the rows.
                restore();
            }
        }

        [Fact]
        public void ParametersAreSavedAndReachTheCache()
        {
            var restore = Keep(typeof(GlobalCache.ParameterCache));
            // The space that Unique inserts is removed from the key.
            string key = Unique("TestKey").Replace(" ", "");
            string id = null;
            try
            {
                id = Create("Setting.Parameter", new { Title = "Test", Key = key, Value = "a", Status = 1 });
                // Create must put the new parameter into ParameterCache.Parameters.
                Assert.Equal("a", GlobalCache.ParameterCache.Parameters.Single(p => p.Key == key).Value);
                // UpdateSettings takes an array of parameters, and must update both the row and
                // the cache.
                ServerFixture.Call("Setting.Parameter", "UpdateSettings", new[] { new { Id = id, Title = "Test", Key = key, Value = "b", Status = 1 } });
                Assert.Equal("b", (string)ServerFixture.Call("Setting.Parameter", "GetOne", parameters: id)["Data"]["Value"]);
                Assert.Equal("b", GlobalCache.ParameterCache.Parameters.Single(p => p.Key == key).Value);
            }
            finally
            {
                // The row is deleted directly through the ORM, not by a request.
                if (id != null) MySqlORM.DB.Delete<SettingParameters>().Where(p => p.Id == id).ExecuteAffrows();
                restore();
            }
        }
    }
}
