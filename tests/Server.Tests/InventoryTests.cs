/*
 * Drives the inventory and purchase jobs through ServerFixture.Call and checks each JSON answer,
 * where Code 0 means success and Data holds the record. The stock tests build a fresh item with
 * MenuTests.CreateItem, so each one works on its own SKU in the shared test database. They read
 * that SKU back with Sku to see what a job changed.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Classes in the Server collection are never run in parallel with one another by xUnit.
    /// </summary>
    [Collection("Server")]
    public class InventoryTests
    {
        /// <summary>
        /// Data of one SKU row, where the stock tests read SkuStock, SkuCost and SkuPrice.
        /// </summary>
        static JToken Sku(string skuId) => ServerFixture.Call("Menu.MenuItemSku", "GetOne", parameters: skuId)["Data"];

        // Create, read, update and remove one record of a thin CRUD class.
        static void Manage(string key, object body, Func<string, object> update)
        {
            var created = ServerFixture.Call(key, "Create", body);
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"];
            // The update body can only be built once Create has returned the id, and every
            // caller's lambda sets Name to Changed for the read that follows.
            Assert.Equal(0, (int)ServerFixture.Call(key, "Update", update(id))["Code"]);
            Assert.Equal("Changed", (string)ServerFixture.Call(key, "GetOne", parameters: id)["Data"]["Name"]);
            Assert.Equal(0, (int)ServerFixture.Call(key, "Remove", parameters: id)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call(key, "GetOne", parameters: id)["Code"]);
        }

        /// <summary>
        /// The Guid suffix keeps names unique, since rows from earlier runs stay in the shared
        /// database.
        /// </summary>
        [Fact]
        public void SuppliersAreManaged() =>
            Manage("Inventory.Supplier", new { Name = "Acme " + Guid.NewGuid().ToString("N"), Phone = "555" }, id => new { Id = id, Name = "Changed", Phone = "555" });

        [Fact]
        public void ShippingAddressesAreManaged() =>
            Manage("Inventory.ShippingAddress", new { Name = "Dock " + Guid.NewGuid().ToString("N"), Street = "1 Main" }, id => new { Id = id, Name = "Changed", Street = "1 Main" });

        [Fact]
        public void ReceivedStockAddsUpAndAveragesTheCost()
        {
            var (itemId, skuId) = MenuTests.CreateItem("Beans " + Guid.NewGuid().ToString("N"));
            // The new SKU starts at 0 units, so this first receipt leaves 10 units at cost 2.
            var first = ServerFixture.Call("Inventory.Stock", "UpdateStock", new { Id = skuId, ItemId = itemId, SkuStock = 10, SkuCost = 2m, SkuPrice = 5m, IsStock = 1 });
            Assert.Equal(0, (int)first["Code"]);
            // Ten more units at cost 4 give 20 units, and the cost is averaged over all of them:
            // (10 × 2 + 10 × 4) / 20 = 3. The price simply takes the newest value, 6.
            var second = ServerFixture.Call("Inventory.Stock", "UpdateStock", new { Id = skuId, ItemId = itemId, SkuStock = 10, SkuCost = 4m, SkuPrice = 6m, IsStock = 1 });
            Assert.Equal(20, (int)second["Data"]["SkuStock"]);
            Assert.Equal(3m, (decimal)second["Data"]["SkuCost"]);
            Assert.Equal(6m, (decimal)second["Data"]["SkuPrice"]);

            // Each receipt logs one row, so filtering the log by this SkuId finds exactly 2. The
            // filter JSON is escaped because it travels in the query string.
            var logs = ServerFixture.Call("Inventory.Stock", "GetAll", parameters: "perpage=0&filter=" + Uri.EscapeDataString("{\"Filters\":[{\"Field\":\"SkuId\",\"Operator\":\"Equal\",\"Value\":\"" + skuId + "\"}]}"));
            Assert.Equal(2, (int)logs["Total"]);

            // A body without Id and ItemId is refused.
            Assert.NotEqual(0, (int)ServerFixture.Call("Inventory.Stock", "UpdateStock", new { SkuStock = 1 })["Code"]);
        }

        [Fact]
        public void ConfirmedAuditSetsTheCountedStock()
        {
            var (itemId, skuId) = MenuTests.CreateItem("Rice " + Guid.NewGuid().ToString("N"));
            ServerFixture.Call("Inventory.Stock", "UpdateStock", new { Id = skuId, ItemId = itemId, SkuStock = 12, SkuCost = 1m, SkuPrice = 2m, IsStock = 1 });

            var audit = ServerFixture.Call("Inventory.InventoryAudit", "Create", new { Description = "count", Items = new[] { new { SId = skuId, ItemId = itemId, ItemName = "Rice", Quantity = 7 } } });
            Assert.Equal(0, (int)audit["Code"]);
            string auditId = (string)audit["Data"]["Id"];
            // Creating the audit alone does not apply the count, so the stock is still 12.
            Assert.Equal(12, (int)Sku(skuId)["SkuStock"]);

            // Confirming replaces the stock with the counted 7 instead of adding it or subtracting
            // it, and it stamps ConfirmDate.
            Assert.Equal(0, (int)ServerFixture.Call("Inventory.InventoryAudit", "ConfirmOrder", new { Id = auditId })["Code"]);
            Assert.Equal(7, (int)Sku(skuId)["SkuStock"]);
            Assert.NotNull(ServerFixture.Call("Inventory.InventoryAudit", "GetOne", parameters: auditId)["Data"]["ConfirmDate"]?.ToString());
        }

        [Fact]
        public void ConfirmedPurchaseOrderReceivesStockAndCancelledOneIsRefused()
        {
            // Stock starts at 4, so receiving 5 should give 9.
            var (itemId, skuId) = MenuTests.CreateItem("Flour " + Guid.NewGuid().ToString("N"), 3m, 4, 1m);
            object Order() => new { Description = "po", Items = new[] { new { SId = skuId, ItemId = itemId, ItemName = "Flour", Quantity = 5, ConfirmQuantity = 5, Cost = 1.5m, Price = 3.5m } } };

            string orderId = (string)ServerFixture.Call("Purchase.OrderList", "Create", Order())["Data"]["Id"];
            Assert.Equal(0, (int)ServerFixture.Call("Purchase.OrderList", "ConfirmOrder", new { Id = orderId })["Code"]);
            // Unlike UpdateStock, the confirmed order sets cost and price outright to the line's
            // 1.5 and 3.5, with no averaging.
            var sku = Sku(skuId);
            Assert.Equal(9, (int)sku["SkuStock"]);
            Assert.Equal(1.5m, (decimal)sku["SkuCost"]);
            Assert.Equal(3.5m, (decimal)sku["SkuPrice"]);

            string cancelledId = (string)ServerFixture.Call("Purchase.OrderList", "Create", Order())["Data"]["Id"];
            // A cancelled order answers Invalid Order when confirmed, and the stock stays at 9.
            Assert.Equal(0, (int)ServerFixture.Call("Purchase.OrderList", "Cancel", new { Id = cancelledId })["Code"]);
            Assert.Equal("Invalid Order", (string)ServerFixture.Call("Purchase.OrderList", "ConfirmOrder", new { Id = cancelledId })["Message"]);
            Assert.Equal(9, (int)Sku(skuId)["SkuStock"]);
        }
    }
}
