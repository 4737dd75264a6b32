/*
 * Runs the menu jobs end to end: categories, items with SKUs, attribute types with their
 * attributes and values, and translated names. Each record is created, read back, changed and
 * removed through ServerFixture.Call. Removal is checked by reading the id again and expecting a
 * non-zero Code or a failure message. CreateItem is shared with the inventory and order tests,
 * which each need a fresh item and SKU.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using telviRo.Common.DB;
using Xunit;

namespace Server.Tests
{
    [Collection("Server")]
    public class MenuTests
    {
        // An item with one stocked SKU, as the item screen saves it; returns (itemId, skuId).
        internal static (string, string) CreateItem(string name, decimal price = 2.5m, int stock = 0, decimal cost = 0m)
        {
            // One new barcode, "B" plus 12 hex characters, is both the item's UPC and the SKU's
            // barcode, so a barcode lookup can find the item later.
            string barcode = "B" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var created = ServerFixture.Call("Menu.MenuItem", "Create", new
            {
                Item = new { Name = name, UPC = barcode, Status = 1 },
                Sku = new[] { new { SkuName = "", SkuPrice = price, SkuCost = cost, SkuStock = stock, IsStock = 1, Barcode = barcode, Status = 1 } }
            });
            Assert.Equal(0, (int)created["Code"]);
            string itemId = (string)created["Data"]["Item"]["Id"];
            // Create answers with the item but without the SKU id, so the detail is read and the
            // Id of the first and only SKU is taken from it.
            var detail = ServerFixture.Call("Menu.MenuItem", "GetOneDetail", parameters: itemId);
            return (itemId, (string)detail["Data"]["ItemSkus"][0]["Id"]);
        }

        [Fact]
        public void InitialRepositoryCreatesTheTables()
        {
            // The schema must already exist when tests run: the test database's table list has to
            // include menu_categories.
            Assert.Contains("menu_categories", MySqlORM.DB.DbFirst.GetTablesByDatabase("telviro_test").ConvertAll(t => t.Name));
        }

        [Fact]
        public void CategoryIsCreatedReadUpdatedAndRemoved()
        {
            var created = ServerFixture.Call("Menu.MenuCategory", "Create", new { Name = "Drinks", Status = 1, Languages = new object[0] });
            Assert.Equal(0, (int)created["Code"]);
            string id = (string)created["Data"]["Id"];

            Assert.Equal("Drinks", (string)ServerFixture.Call("Menu.MenuCategory", "GetOne", parameters: id)["Data"]["Name"]);

            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuCategory", "Update", new { Id = id, Name = "Cold Drinks", Status = 1, Languages = new object[0] })["Code"]);
            Assert.Equal("Cold Drinks", (string)ServerFixture.Call("Menu.MenuCategory", "GetOne", parameters: id)["Data"]["Name"]);

            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuCategory", "Remove", parameters: id)["Code"]);
            // A removed category reads back with the message Get Item Failed.
            Assert.Equal("Get Item Failed", (string)ServerFixture.Call("Menu.MenuCategory", "GetOne", parameters: id)["Message"]);
        }

        [Fact]
        public void ItemWithSkuIsCreatedFoundByBarcodeUpdatedAndRemoved()
        {
            var (itemId, skuId) = CreateItem("Cola " + Guid.NewGuid().ToString("N"), 1.99m);
            // The barcode is read from the SKU because CreateItem returns only the two ids.
            string barcode = (string)ServerFixture.Call("Menu.MenuItemSku", "GetOne", parameters: skuId)["Data"]["Barcode"];

            // A barcode lookup answers with the item, not the SKU. Data.Id is the item id, and the
            // SKU and its price sit under ItemSkus.
            var found = ServerFixture.Call("Menu.MenuItemSku", "GetByBarcode", parameters: barcode);
            Assert.Equal(itemId, (string)found["Data"]["Id"]);
            Assert.Equal(1.99m, (decimal)found["Data"]["ItemSkus"][0]["SkuPrice"]);

            // The update body carries only Id, Name and Status, yet the job succeeds.
            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuItem", "Update", new { Id = itemId, Name = "Cola Zero", Status = 1 })["Code"]);
            Assert.Equal("Cola Zero", (string)ServerFixture.Call("Menu.MenuItem", "GetOne", parameters: itemId)["Data"]["Name"]);

            // Removing the item also removes its SKU, and a second Remove of the same id is
            // refused.
            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuItem", "Remove", parameters: itemId)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuItem", "GetOne", parameters: itemId)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuItemSku", "GetOne", parameters: skuId)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuItem", "Remove", parameters: itemId)["Code"]);
        }

        [Fact]
        public void DeletingTheLastSkuRemovesTheItem()
        {
            var (itemId, skuId) = CreateItem("Chips " + Guid.NewGuid().ToString("N"));
            // Deleting an item's only SKU removes the item too. A Delete without a SKU Id is
            // refused.
            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuItemSku", "Delete", new { Id = skuId, ItemId = itemId })["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuItem", "GetOne", parameters: itemId)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuItemSku", "Delete", new { ItemId = itemId })["Code"]);
        }

        [Fact]
        public void AttributeTypeHoldsAttributesWithValuesAndRemovingItRemovesThem()
        {
            var type = ServerFixture.Call("Menu.MenuAttributeType", "Create", new { Name = "Options", Languages = new object[0], MenuTypeAttributeList = new object[0] });
            Assert.Equal(0, (int)type["Code"]);
            string typeId = (string)type["Data"]["Id"];

            var attribute = ServerFixture.Call("Menu.MenuAttribute", "Create", new
            {
                Name = "Size", TypeId = typeId, Languages = new object[0],
                MenuAttributeValues = new[] { new { Name = "Small", Languages = new object[0] }, new { Name = "Large", Languages = new object[0] } }
            });
            Assert.Equal(0, (int)attribute["Code"]);
            // The created attribute's id is under Data.MenuTypeAttribute, and its two values are
            // saved with it.
            string attributeId = (string)attribute["Data"]["MenuTypeAttribute"]["Id"];

            var values = ServerFixture.Call("Menu.MenuAttribute", "GetAllById", parameters: attributeId)["Data"]["MenuAttributeValues"];
            // The names are sorted before comparing, so the order in which the values come back
            // does not matter.
            Assert.Equal(new[] { "Large", "Small" }, values.Select(v => (string)v["Name"]).OrderBy(n => n));

            // Removing the type removes the attribute under it as well.
            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuAttributeType", "Remove", parameters: typeId)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuAttributeType", "GetOne", parameters: typeId)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuAttribute", "GetOne", parameters: attributeId)["Code"]);
        }

        [Fact]
        public void MenuLanguageIsCreatedReadAndRemoved()
        {
            // ItemId is random, so the language row belongs to no real item. Only the name read
            // back and the removal are checked.
            var created = ServerFixture.Call("Menu.MenuLanguage", "Create", new { ItemId = "item-" + Guid.NewGuid().ToString("N"), Key = "menu_item", Name = "Limonade", LanguageId = 2 });
            string id = (string)created["Data"]["Id"];
            Assert.Equal("Limonade", (string)ServerFixture.Call("Menu.MenuLanguage", "GetOne", parameters: id)["Data"]["Name"]);
            Assert.Equal(0, (int)ServerFixture.Call("Menu.MenuLanguage", "Remove", parameters: id)["Code"]);
            Assert.NotEqual(0, (int)ServerFixture.Call("Menu.MenuLanguage", "GetOne", parameters: id)["Code"]);
        }
    }
}
