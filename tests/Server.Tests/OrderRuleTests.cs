/*
 * Tests for the order rules, mostly driven through the "Orders.OrderList" job via
 * ServerFixture.Call, checking the totals it sends back for order discounts, item discounts, item
 * taxes, the default tax and the CDP price setting. The stock test instead calls
 * OrderService.RenewStock directly and reads the MySQL rows. The helpers come from OrderTests
 * through using static: Licensed swaps in an empty parameter list, NewOrder and AddItems build an
 * order in Redis, and Ok asserts Code 0 and returns Data. Tests that change static caches
 * (Tax.DefaultTax, the CDP fields of ParameterCache) put the old values back in finally, so a
 * failed assert does not leak them into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.Repository.Services;
using Xunit;
using static Server.Tests.OrderTests;

namespace Server.Tests
{
    // The rules the order jobs rest on: discounts and taxes in OrderService.CalculateOrder, stock changes when an order completes.
    [Collection("Server")]
    public class OrderRuleTests
    {
        /// <summary>
        /// Sends one whole-order DiscountValue for the order's RedisId. The value is text, so "10%"
        /// takes the percentage form and "3" the fixed form. Returns Data holding the recalculated
        /// order.
        /// </summary>
        private static JObject Discount(JObject order, string value) =>
            Ok(ServerFixture.Call("Orders.OrderList", "OrderDiscount", new { RedisId = (string)order["RedisId"], Order = new { DiscountValue = value } }));

        /// <summary>
        /// Builds a one-unit item that is not tax-free, with a fresh ItemId and one tax entry of
        /// the given rate. The extra fields are merged before ItemId and Taxes are set, so extra
        /// can override IsTaxFree (as Bread does) but not the id or the tax list.
        /// </summary>
        private static JObject Taxed(string name, decimal price, decimal rate, object extra = null)
        {
            var item = Item(name, price, 1, new { IsTaxFree = 0 });
            if (extra != null) item.Merge(JObject.FromObject(extra));
            item["ItemId"] = Unique("item");
            item["Taxes"] = new JArray(JObject.FromObject(new { TaxId = "tax", Value = rate }));
            return item;
        }

        [Fact]
        public void OrderDiscountIsAPercentageOfTheTotalOrAFixedAmountNeverAboveTheTotal()
        {
            Licensed(() =>
            {
                // The order is 2 × 10 = 20. A 10% discount takes 2 off, leaving 18.
                var order = AddItems(NewOrder(NewStation()), Item("Wine", 10m, 2));
                var percent = Discount(order, "10%");
                Assert.Equal(2m, (decimal)percent["Order"]["OrderDiscount"]);
                Assert.Equal(18m, (decimal)percent["Order"]["Total"]);

                // Each call replaces the earlier discount rather than adding to it: after 10% and
                // then 3, the total is 17, not 15.
                var fixedAmount = Discount(order, "3");
                Assert.Equal(3m, (decimal)fixedAmount["Order"]["OrderDiscount"]);
                Assert.Equal(17m, (decimal)fixedAmount["Order"]["Total"]);

                // A fixed 50 is above the 20 total, so the discount stops at the total and the
                // total is 0. The empty value leaves the full 20.
                Assert.Equal(0m, (decimal)Discount(order, "50")["Order"]["Total"]);
                Assert.Equal(20m, (decimal)Discount(order, "")["Order"]["Total"]);
            });
        }

        [Fact]
        public void ItemDiscountIsAPercentageOfTheLineOrAFixedAmountPerUnitAndOnlyOnDiscountableItems()
        {
            Licensed(() =>
            {
                // Beer is 2 × 4 = 8 and Stamp is 3 × 1 = 3 but not discountable, so the order is
                // 11. Each call below sends the same value for both lines.
                var order = AddItems(NewOrder(NewStation()), Item("Beer", 4m, 2), Item("Stamp", 1m, 3, new { IsDiscountable = 0 }));
                var items = (JArray)order["Order"]["Items"];
                string beer = (string)items[0]["RedisKey"], stamp = (string)items[1]["RedisKey"];
                JObject ItemDiscount(string value) => Ok(ServerFixture.Call("Orders.OrderList", "ItemDiscount", new
                {
                    RedisId = (string)order["RedisId"],
                    Order = new { Items = new[] { new { RedisKey = beer, DiscountValue = value }, new { RedisKey = stamp, DiscountValue = value } } }
                }));

                // 25% of the 8 Beer line is 2 and Stamp is untouched, so 11 − 2 = 9.
                var percent = ItemDiscount("25%");
                Assert.Equal(2m, (decimal)percent["Order"]["ItemDiscount"]);
                Assert.Equal(9m, (decimal)percent["Order"]["Total"]);

                // A plain number is per unit: 1 × 2 beers = 2 on Beer and 0 on Stamp. It replaces
                // the 25%, so the total is 9 again.
                var perUnit = ItemDiscount("1");
                Assert.Equal(2m, (decimal)perUnit["Order"]["Items"][0]["Discount"]);
                Assert.Equal(0m, (decimal)perUnit["Order"]["Items"][1]["Discount"]);
                Assert.Equal(9m, (decimal)perUnit["Order"]["Total"]);
            });
        }

        [Fact]
        public void ItemTaxIsItsRateOnTheDiscountedLineAndTaxFreeDropsIt()
        {
            Licensed(() =>
            {
                // Soap is 10 at 8%, giving 0.8 tax. Bread is tax-free and adds none. Total is 10 +
                // 5 + 0.8 = 15.8.
                var order = AddItems(NewOrder(NewStation()), Taxed("Soap", 10m, 8m), Taxed("Bread", 5m, 8m, new { IsTaxFree = 1 }));
                Assert.Equal(0.8m, (decimal)order["Order"]["Tax"]);
                Assert.Equal(15.8m, (decimal)order["Order"]["Total"]);

                var items = (JArray)order["Order"]["Items"];
                // Halving the Soap line to 5 halves its tax to 0.4, so the tax is taken after the
                // item discount.
                var discounted = Ok(ServerFixture.Call("Orders.OrderList", "ItemDiscount", new
                {
                    RedisId = (string)order["RedisId"],
                    Order = new { Items = new[] { new { RedisKey = (string)items[0]["RedisKey"], DiscountValue = "50%" } } }
                }));
                Assert.Equal(0.4m, (decimal)discounted["Order"]["Tax"]);

                // SetTaxFree on the whole order drops all tax. The total of 10 is Soap's 5 after
                // its 50% discount plus Bread's 5.
                var taxFree = Ok(ServerFixture.Call("Orders.OrderList", "SetTaxFree", new { RedisId = (string)order["RedisId"], Order = new { IsTaxFree = 1 } }));
                Assert.Equal(0m, (decimal)taxFree["Order"]["Tax"]);
                Assert.Equal(10m, (decimal)taxFree["Order"]["Total"]);
            });
        }

        [Fact]
        public void ManualItemWithoutTaxesTakesTheDefaultTax()
        {
            // DefaultTax is static, so it is saved here and restored in finally. A 20 item with no
            // Taxes then takes 5% = 1, for a total of 21.
            var defaultTax = telviRo.Repository.GlobalCache.Tax.DefaultTax;
            telviRo.Repository.GlobalCache.Tax.DefaultTax = new SettingTax { Id = "default", Name = "State", Value = 5m };
            try
            {
                Licensed(() =>
                {
                    var order = AddItems(NewOrder(NewStation()), Item("Open item", 20m, 1, new { IsTaxFree = 0 }));
                    Assert.Equal(1m, (decimal)order["Order"]["Tax"]);
                    Assert.Equal(21m, (decimal)order["Order"]["Total"]);
                });
            }
            finally { telviRo.Repository.GlobalCache.Tax.DefaultTax = defaultTax; }
        }

        // With prices that carry the CDP, the price takes the rate once and the item's CDP is the rate on its own price.
        [Fact]
        public void PriceWithCdpTakesTheRateOnceAndItsCdpIsTheRateOnThePrice()
        {
            // All three ParameterCache fields are saved as one tuple and restored together. With a
            // rate of 0.04, the price 5 becomes 5 × 1.04 = 5.2 and ItemCdp is 0.2.
            var (account, rate, type) = (ParameterCache.IsCdpAccount, ParameterCache.CdpRate, ParameterCache.IsItemPriceWithCdp);
            (ParameterCache.IsCdpAccount, ParameterCache.CdpRate, ParameterCache.IsItemPriceWithCdp) = (1, 0.04m, 1);
            try
            {
                Licensed(() =>
                {
                    var item = AddItems(NewOrder(NewStation()), Item("Milk", 5m, 1))["Order"]["Items"][0];
                    Assert.Equal(5.2m, (decimal)item["Price"]);
                    Assert.Equal(0.2m, (decimal)item["ItemCdp"]);
                    Assert.Equal((decimal)item["ItemRawCdp"], (decimal)item["ItemCdp"]);
                });
            }
            finally { (ParameterCache.IsCdpAccount, ParameterCache.CdpRate, ParameterCache.IsItemPriceWithCdp) = (account, rate, type); }
        }

        [Fact]
        public void ItemOfASkuThatIsGoneIsStillAdded()
        {
            Licensed(() =>
            {
                // The SkuId is a fresh random id with no row behind it, yet the item is added and
                // its 3 counts in the total.
                var order = AddItems(NewOrder(NewStation()), Item("Old size", 3m, 1, new { SkuId = Unique("sku") }));
                Assert.Equal(3m, (decimal)order["Order"]["Total"]);
            });
        }

        [Fact]
        public void CompletedOrderTakesItsQuantityFromStockAndFromTheOldestStockLogsFirst()
        {
            // Runs outside Licensed, straight on the database rows. The SKU starts with 20 in
            // stock, and there are two stock logs of 3 and 10.
            var sku = MySqlORM.DB.GetRepository<MenuItemSku>().InsertOrUpdate(new MenuItemSku { ItemId = Unique("item"), SkuName = "Can", IsStock = 1, SkuStock = 20, Status = 1 });
            var logs = MySqlORM.DB.GetRepository<InventoryStockLogs>();
            var oldest = logs.InsertOrUpdate(new InventoryStockLogs { SkuId = sku.Id, ItemId = sku.ItemId, Quantity = 3, Status = 1 });
            var newer = logs.InsertOrUpdate(new InventoryStockLogs { SkuId = sku.Id, ItemId = sku.ItemId, Quantity = 10, Status = 1 });
            // The oldest log is backdated a day, so it stays first by created_at even when both
            // inserts land in the same second.
            MySqlORM.DB.Ado.ExecuteNonQuery("UPDATE inventory_stock_logs SET created_at = created_at - INTERVAL 1 DAY WHERE id = @id", new { id = oldest.Id });

            // 2 units of a 3-pack take 6: stock goes 20 → 14. The oldest log sells all of its 3,
            // and the newer log takes the remaining 3.
            OrderService.RenewStock(new OrderItemModel { SkuId = sku.Id, IsStock = 1, Quantity = 2, Unit = new MenuItemUnit { Quantity = 3 } });

            Assert.Equal(14, MySqlORM.DB.Select<MenuItemSku>().Where(s => s.Id == sku.Id).ToOne().SkuStock);
            Assert.Equal(3, MySqlORM.DB.Select<InventoryStockLogs>().Where(l => l.Id == oldest.Id).ToOne().SoldQuantity);
            Assert.Equal(3, MySqlORM.DB.Select<InventoryStockLogs>().Where(l => l.Id == newer.Id).ToOne().SoldQuantity);

            // An item with IsStock 0 leaves the stock at 14.
            OrderService.RenewStock(new OrderItemModel { SkuId = sku.Id, IsStock = 0, Quantity = 5 });
            Assert.Equal(14, MySqlORM.DB.Select<MenuItemSku>().Where(s => s.Id == sku.Id).ToOne().SkuStock);
        }
    }
}
