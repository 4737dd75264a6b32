/*
 * These tests drive the coupon, promotion, loyalty and lottery request keys through
 * ServerFixture.Call against one shared test database. Each test names its records with a Guid
 * suffix so that they cannot clash with rows from other tests or earlier runs. CreateReadRemove
 * makes four calls in a fixed order: Create, GetOne, Remove, then a GetOne that must fail. Rule
 * builds the rule payload that coupons and promotions need. Items and logged-in users come from
 * MenuTests.CreateItem and the AccountTests helpers, so these tests depend on what those helpers
 * return.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Every class marked with the "Server" collection shares one ServerFixture. xUnit does not run
    /// classes of the same collection in parallel, so these tests never overlap with the report or
    /// settings tests.
    /// </summary>
    [Collection("Server")]
    public class PromotionLoyaltyTests
    {
        /// <summary>
        /// Appends a space and a 32-hex-digit Guid (format "N"). For example, Unique("Soap") gives
        /// "Soap " followed by 32 hex characters, so titles stay distinct across tests and reruns.
        /// </summary>
        static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N");

        // Create, read and remove one record of a thin CRUD class; returns what GetOne read.
        static JToken CreateReadRemove(string key, object body)
        {
            var created = ServerFixture.Call(key, "Create", body);
            // Code 0 is the success value; every file checks it this way.
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"];
            var read = ServerFixture.Call(key, "GetOne", parameters: id)["Data"];
            Assert.Equal(0, (int)ServerFixture.Call(key, "Remove", parameters: id)["Code"]);
            // After Remove, GetOne must answer with a nonzero Code, which shows the record can no
            // longer be read.
            Assert.NotEqual(0, (int)ServerFixture.Call(key, "GetOne", parameters: id)["Code"]);
            // Returns the read taken before removal, so callers can assert on the value that was
            // actually stored.
            return read;
        }

        /// <summary>
        /// The payload nests as RuleDetail.Rules with Type 1, Buy 0, Get 0 and Value 10. The first
        /// coupon assertion shows that Create fails without it, so every coupon and promotion
        /// create here passes it.
        /// </summary>
        static object Rule() => new { Rules = new { Type = 1, Buy = 0, Get = 0, Value = 10m } };

        [Fact]
        public void CouponGetsACodeAndItsItemsArePushedAndRemoved()
        {
            // A coupon sent without RuleDetail must be refused. The check is on the Message text
            // "Create Failed", not on Code.
            Assert.Equal("Create Failed", (string)ServerFixture.Call("Promotions.Coupon", "Create", new { Title = Unique("No rule"), Type = "1", Status = 1 })["Message"]);

            var created = ServerFixture.Call("Promotions.Coupon", "Create", new { Title = Unique("Ten off"), Type = "1", Status = 1, RuleDetail = Rule() });
            Assert.Equal(0, (int)created["Code"]);
            string couponId = (string)created["Data"]["Id"];
            // The request carries no Code, so the server must issue one when the coupon is
            // created.
            Assert.False(string.IsNullOrEmpty((string)created["Data"]["Code"]));

            var (itemId, skuId) = MenuTests.CreateItem(Unique("Soap"));
            var pushed = ServerFixture.Call("Promotions.Coupon", "PushItem", new[] { new { CouponId = couponId, ItemId = itemId, SkuId = skuId } });
            // PushItem answers with the pushed rows, each carrying its MenuItemSku. The first
            // row's sku Id must be the one sent.
            Assert.Equal(skuId, (string)pushed["Data"][0]["MenuItemSku"]["Id"]);
            Assert.Single(ServerFixture.Call("Promotions.Coupon", "GetOne", parameters: couponId)["Data"]["CouponItem"]);
            // The Update body carries no Code field.
            Assert.Equal(0, (int)ServerFixture.Call("Promotions.Coupon", "Update", new { Id = couponId, Title = Unique("Ten off"), Type = "1", Status = 1, RuleDetail = Rule() })["Code"]);
            // The code read after the update must equal the one issued at Create, so an update
            // must not replace or clear it.
            Assert.Equal((string)created["Data"]["Code"], (string)ServerFixture.Call("Promotions.Coupon", "GetOne", parameters: couponId)["Data"]["Code"]);

            // The removal is matched by CouponId and ItemId only, and its answer is not checked;
            // the GetOne below is what proves the item is gone.
            ServerFixture.Call("Promotions.Coupon", "RemoveItem", new[] { new { CouponId = couponId, ItemId = itemId } });
            Assert.Empty(ServerFixture.Call("Promotions.Coupon", "GetOne", parameters: couponId)["Data"]["CouponItem"]);
            Assert.Equal(0, (int)ServerFixture.Call("Promotions.Coupon", "Remove", parameters: couponId)["Code"]);
        }

        [Fact]
        public void PromotionHoldsItsItemsUntilRemoved()
        {
            // A promotion has the same shape as a coupon. PromotionId takes the place of CouponId,
            // and its items come back under PromotionItem.
            var created = ServerFixture.Call("Promotions.Promotion", "Create", new { Title = Unique("Buy one"), Type = "1", Status = 1, RuleDetail = Rule() });
            Assert.Equal(0, (int)created["Code"]);
            string promotionId = (string)created["Data"]["Id"];
            var (itemId, skuId) = MenuTests.CreateItem(Unique("Tea"));
            ServerFixture.Call("Promotions.Promotion", "PushItem", new[] { new { PromotionId = promotionId, ItemId = itemId, SkuId = skuId } });
            Assert.Single(ServerFixture.Call("Promotions.Promotion", "GetOne", parameters: promotionId)["Data"]["PromotionItem"]);
            Assert.Equal(0, (int)ServerFixture.Call("Promotions.Promotion", "Remove", parameters: promotionId)["Code"]);
            // After Remove, GetOne must fail with a nonzero Code.
            Assert.NotEqual(0, (int)ServerFixture.Call("Promotions.Promotion", "GetOne", parameters: promotionId)["Code"]);
        }

        [Fact]
        public void CustomerGetsAMemberIdAndIsFoundByIt()
        {
            // Creates a user whose role allows the Loyalty.Customer Create router and logs in with
            // that user's Pin. The token is passed on every later customer call.
            string token = AccountTests.Login(AccountTests.CreateUserWithRouter("Loyalty.Customer", "Create").Pin);
            // The same Create sent without a token must fail, so creating a customer requires a
            // permitted login.
            Assert.NotEqual(0, (int)ServerFixture.Call("Loyalty.Customer", "Create", new { Name = Unique("Ann"), Phone = "5550100", Status = 1 })["Code"]);
            var created = ServerFixture.Call("Loyalty.Customer", "Create", new { Name = Unique("Ann"), Phone = "5550100", Status = 1 }, token: token);
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"], memberId = (string)created["Data"]["MemberId"];
            // MemberId is not in the request, so it must be issued by the server.
            Assert.False(string.IsNullOrEmpty(memberId));
            Assert.Equal(id, (string)ServerFixture.Call("Loyalty.Customer", "GetByMemberId", parameters: memberId, token: token)["Data"]["Id"]);

            // The update sends back the issued MemberId and sets Points to 12; the GetOne that
            // follows must read 12.
            Assert.Equal(0, (int)ServerFixture.Call("Loyalty.Customer", "Update", new { Id = id, MemberId = memberId, Name = "Ann B", Points = 12m, Status = 1 }, token: token)["Code"]);
            Assert.Equal(12m, (decimal)ServerFixture.Call("Loyalty.Customer", "GetOne", parameters: id, token: token)["Data"]["Points"]);
            Assert.Equal(0, (int)ServerFixture.Call("Loyalty.Customer", "Remove", parameters: id, token: token)["Code"]);
            // Once the customer is removed, looking it up by member id must fail as well.
            Assert.NotEqual(0, (int)ServerFixture.Call("Loyalty.Customer", "GetByMemberId", parameters: memberId, token: token)["Code"]);
        }

        [Fact]
        public void LevelIsBoundToLoyaltyPromotionsAndRebindingReplacesThem()
        {
            // This local function creates a loyalty promotion and returns its Id without checking
            // Code.
            string Promotion() => (string)ServerFixture.Call("Loyalty.Promotion", "Create", new { Title = Unique("Gold deal"), Status = 1, Type = 1 })["Data"]["Id"];
            string first = Promotion(), second = Promotion();
            string levelId = (string)ServerFixture.Call("Loyalty.Level", "Create", new { Name = Unique("Gold"), Point = 100m })["Data"]["Id"];

            // BindPromotion takes the list of bindings as the body and the level id as parameters.
            ServerFixture.Call("Loyalty.Level", "BindPromotion", new[] { new { LevelId = levelId, PromotionId = first } }, levelId);
            ServerFixture.Call("Loyalty.Level", "BindPromotion", new[] { new { LevelId = levelId, PromotionId = second } }, levelId);
            var bound = ServerFixture.Call("Loyalty.Level", "GetOne", parameters: levelId)["Data"]["Promotions"];
            // Single throws on zero or two entries. Exactly one binding, to the second promotion,
            // shows that the second bind replaced the first instead of adding to it.
            Assert.Equal(second, (string)((JArray)bound).Single()["PromotionId"]);
            // Only the level is removed; the two promotions stay in the database.
            Assert.Equal(0, (int)ServerFixture.Call("Loyalty.Level", "Remove", parameters: levelId)["Code"]);
        }

        [Fact]
        public void LoyaltyRulesPointsAndRedeemLogsAreKept()
        {
            // Data is sent as the JSON text "{}", a string, not an object.
            Assert.Equal("Rule", (string)CreateReadRemove("Loyalty.Rule", new { Name = "Rule", Data = "{}" })["Name"]);
            // The customer id is only a unique string. No customer record is created for it.
            string customer = Unique("c");
            // The point and redeem logs each go through create, read and remove, and the stored
            // Point must come back unchanged: 25 for the point log, 10 for the redeem log.
            Assert.Equal(25m, (decimal)CreateReadRemove("Loyalty.PointLog", new { CustomerId = customer, Point = 25m, Type = 1, Status = 1 })["Point"]);
            Assert.Equal(10m, (decimal)CreateReadRemove("Loyalty.RedeemLog", new { CustomerId = customer, Point = 10m, Status = 1 })["Point"]);
        }

        [Fact]
        public void LotteryVendorIsKeptAndASaleIsRecordedAtTheStation()
        {
            // The vendor is already removed when the sale below is created, and the sale still
            // refers to its Id.
            var vendor = CreateReadRemove("Lottery.LotteryVendor", new { Name = Unique("Powerball"), Price = 2m });
            // The sale is wrapped in LotteryTransactions. The station is given through the
            // request's stationId, not in the body.
            var sale = ServerFixture.Call("Lottery.LotteryTransaction", "Create",
                new { LotteryTransactions = new { VendorId = (string)vendor["Id"], Price = 2m, Total = 4m, TransactionType = 1, Status = 1 } }, stationId: "station-lottery");
            Assert.Equal(0, (int)sale["Code"]);
            var read = ServerFixture.Call("Lottery.LotteryTransaction", "GetOne", parameters: (string)sale["Data"]["Id"])["Data"];
            // The saved row's StationId must come from the request: "station-lottery".
            Assert.Equal("station-lottery", (string)read["StationId"]);
            Assert.Equal(4m, (decimal)read["Total"]);
        }
    }
}
