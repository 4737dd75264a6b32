/*
 * Tests house-account members through ServerFixture.Call, and member transaction records through
 * CallInShift, which calls CoreFactory directly so a ShiftId can be set or left out. The member
 * test creates a member, finds it by a name filter, updates it and removes it. The record test
 * needs a shift and checks that GetAll groups records under their total.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telviRo.Core;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using Xunit;
using static Server.Tests.OrderTests;

namespace Server.Tests
{
    [Collection("Server")]
    public class HouseAccountTests
    {
        /// <summary>
        /// Defaults to shift-1; a null body stays null instead of being serialized to the text
        /// "null".
        /// </summary>
        private static JObject CallInShift(string method, object body = null, string parameters = null, string shiftId = "shift-1")
        {
            var request = new RequestModel { Key = "HouseAccount.HouseAccountTransaction", Method = method, Parameters = parameters, ShiftId = shiftId,
                Body = body == null ? null : JsonConvert.SerializeObject(body) };
            return JObject.Parse(new CoreFactory().Run(request).Body);
        }

        [Fact]
        public void MemberIsCreatedFoundUpdatedAndRemoved()
        {
            string name = Unique("Acme");
            var member = Ok(ServerFixture.Call("HouseAccount.Account", "Create", new { Name = name, Company = "Acme Ltd", Credits = 100m, Status = 1 }));
            string id = (string)member["Id"];

            var found = ServerFixture.Call("HouseAccount.Account", "GetAll", parameters: Filter("Name", name));
            Assert.Equal(1, (int)found["Total"]);
            Assert.Equal(id, (string)found["Data"][0]["Id"]);

            // The returned member object itself is edited and sent back as the Update body.
            member["Credits"] = 250m;
            Assert.Equal(0, (int)ServerFixture.Call("HouseAccount.Account", "Update", member)["Code"]);
            Assert.Equal(250m, (decimal)Ok(ServerFixture.Call("HouseAccount.Account", "GetOne", parameters: id))["Credits"]);

            Assert.Equal(0, (int)ServerFixture.Call("HouseAccount.Account", "Remove", parameters: id)["Code"]);
            // After Remove, GetOne reports Get Item Failed and a second Remove reports Remove
            // Failed.
            Assert.Equal("Get Item Failed", (string)ServerFixture.Call("HouseAccount.Account", "GetOne", parameters: id)["Message"]);
            Assert.Equal("Remove Failed", (string)ServerFixture.Call("HouseAccount.Account", "Remove", parameters: id)["Message"]);
        }

        [Fact]
        public void MemberRecordsAreKeptInAShiftAndListedWithTheirTotal()
        {
            // With no shift, GetAll is refused with Please Shift In.
            Assert.Equal("Please Shift In", (string)CallInShift("GetAll", shiftId: null)["Message"]);

            // The cached user list is swapped for an empty one during the test and restored in
            // finally.
            var users = UserList.Users;
            UserList.Users = new List<Users>();
            try
            {
                string account = Unique("order");
                var first = Ok(CallInShift("Create", new { OrderId = account, ApproveAmount = 40m, Amount = 40m, TransType = 1, Status = 1 }));
                Ok(CallInShift("Create", new { OrderId = account, ApproveAmount = 12.5m, Amount = 12.5m, TransType = 1, Status = 1 }));

                var records = CallInShift("GetAll", parameters: Filter("OrderId", account));
                Assert.Equal(2, (int)records["Total"]);
                // GetAll's Data is an object with one property per total: 40 + 12.5 gives the
                // single key "52.5", parsed with InvariantCulture, and its value is the array of
                // both records.
                var byTotal = ((JObject)records["Data"]).Properties().Single();
                Assert.Equal(52.5m, decimal.Parse(byTotal.Name, System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal(2, ((JArray)byTotal.Value).Count);

                // After removing the first record by Id, GetOne for it reports Get Item Failed.
                Assert.Equal(0, (int)CallInShift("Remove", parameters: (string)first["Id"])["Code"]);
                Assert.Equal("Get Item Failed", (string)CallInShift("GetOne", parameters: (string)first["Id"])["Message"]);
            }
            finally { UserList.Users = users; }
        }
    }
}
