/*
 * Tests the Store and Language keys. Departments and store languages go through
 * ServerFixture.Call; StoreData calls go through the local Run, whose send callback adds each
 * message to a list and returns the message length. Tests that change StoreCache static fields
 * save them first and restore them in finally.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Core;
using telviRo.Model;
using telviRo.ShareData;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class StoreTests
    {
        // As the server joins it: with the session's send, which StoreData keeps.
        private static JObject Run(string method, string parameters, List<string> sent)
        {
            // The request carries no body.
            var request = new RequestModel { Key = "Store.StoreData", Method = method, Parameters = parameters };
            return JObject.Parse(new CoreFactory().Run(request, message => { sent.Add(message); return message.Length; }).Body);
        }

        [Fact]
        public void DepartmentsAreManagedAndSorted()
        {
            // Eight hex characters are enough to keep names distinct.
            string t = Guid.NewGuid().ToString("N").Substring(0, 8);
            var created = ServerFixture.Call("Store.Department", "Create", new { Name = "Dept" + t, Status = 1, Languages = new[] { new { Name = "Abt" + t, LanguageId = 2 } } });
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"];
            // Each entry in Languages must become a MenuLanguage row with ItemId equal to the
            // department Id and Key "department".
            Assert.NotNull(MySqlORM.DB.Select<telviRo.Entity.MenuLanguage>().Where(l => l.ItemId == id && l.Key == "department").ToOne());

            // The update sends an empty Languages list.
            Assert.Equal(0, (int)ServerFixture.Call("Store.Department", "Update", new { Id = id, Name = "Dep2" + t, Status = 1, Languages = new object[0] })["Code"]);
            Assert.Equal("Dep2" + t, (string)ServerFixture.Call("Store.Department", "GetOne", parameters: id)["Data"]["Name"]);
            // SortDepartment takes an array of { Id, Sort } pairs.
            Assert.Equal(0, (int)ServerFixture.Call("Store.Department", "SortDepartment", new[] { new { Id = id, Sort = 9 } })["Code"]);
            Assert.Equal(9, (int)ServerFixture.Call("Store.Department", "GetOne", parameters: id)["Data"]["Sort"]);

            Assert.Equal(0, (int)ServerFixture.Call("Store.Department", "Remove", parameters: id)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Store.Department", "GetOne", parameters: id)["Code"]);
        }

        [Fact]
        public void StoreInformationComesFromTheCache()
        {
            var before = StoreCache.StoreInformation;
            try
            {
                // The cache is set directly; GetStore must answer with this Name.
                StoreCache.StoreInformation = new StoreInformationModel { Name = "Corner Shop" };
                Assert.Equal("Corner Shop", (string)Run("GetStore", null, new List<string>())["Data"]["Name"]);
            }
            finally
            {
                StoreCache.StoreInformation = before;
            }
        }

        [Fact]
        public void DemoModeNeedsTheSwitchCodeJustIssued()
        {
            bool before = StoreCache.IsMasterServer;
            try
            {
                // Makes the server act as master for the mode-switch calls.
                StoreCache.IsMasterServer = true;
                var sent = new List<string>();
                // Data is itself JSON text, so it is parsed a second time. Its value must equal
                // the code stored in Redis under "Switch_Mode_Code".
                var code = JObject.Parse((string)Run("StoreModeSwitch", null, sent)["Data"]);
                Assert.Equal((string)code["value"], CSRedisORM.DB.Get("Switch_Mode_Code"));

                // Prefixing "x" makes the code wrong, so SetDemoMode must refuse with "Code Not
                // Match".
                Assert.Equal("Code Not Match", (string)Run("SetDemoMode", "x" + code["value"], sent)["Message"]);
                // Neither call sent anything through the session callback.
                Assert.Empty(sent);
            }
            finally
            {
                StoreCache.IsMasterServer = before;
            }
        }

        [Fact]
        public void StoreLanguagesAreManaged()
        {
            string t = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The Create answer's Code is not checked before its Id is read.
            string id = (string)ServerFixture.Call("Language.StoreLanguage", "Create", new { ItemId = "i" + t, Key = "store", Name = "Laden", LanguageId = 2 })["Data"]["Id"];
            Assert.Equal("Laden", (string)ServerFixture.Call("Language.StoreLanguage", "GetOne", parameters: id)["Data"]["Name"]);
            // The update changes both the Name and the LanguageId.
            Assert.Equal(0, (int)ServerFixture.Call("Language.StoreLanguage", "Update", new { Id = id, ItemId = "i" + t, Key = "store", Name = "Tienda", LanguageId = 3 })["Code"]);
            Assert.Equal("Tienda", (string)ServerFixture.Call("Language.StoreLanguage", "GetOne", parameters: id)["Data"]["Name"]);
            Assert.Equal(0, (int)ServerFixture.Call("Language.StoreLanguage", "Remove", parameters: id)["Code"]);
        }
    }
}
