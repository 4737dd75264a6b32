/*
 * Merges barcode scans into an order cached in Redis: the cached order is loaded by its key, and
 * each scanned barcode is resolved to a menu item and SKU in the database. Each resolved line gets
 * bottle deposit, category, taxes, an optional CDP price and promotions, and is appended after the
 * existing lines. The whole order is then recalculated, written back and given a fresh expiry. All
 * lines must map to one order type. When fuzzy barcode matching is on and only a partial match
 * exists, the method returns the candidate items instead and saves nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pos.Entity;
using SnowflakeID;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.ShareData;
using static telviRo.Common.DB.MySqlORM;
using RedisDB = telviRo.Common.DB.CSRedisORM;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
        /// <summary>
        /// Returns the input unchanged when no cached order exists; otherwise returns the cached
        /// order. From each incoming item it reads Barcode, ItemType, IsTaxFree, IsEbt,
        /// IsCustomEbt, Total and WeightUnit, and every other field of the new line comes from the
        /// database.
        /// </summary>
        public OrderModel AddItemByBarcode(OrderModel data) //订单数据(保证数据完整)
        {
            // Nothing is written to Redis on this path, and the caller gets its own object back.
            if (!RedisDB.DB.Exists(data.RedisId)) return data;

            string redisKey = data.RedisId;

            string prevData = RedisDB.DB.Get(data.RedisId);

            // The cached order is the base; data only contributes its Id, when set, and its items.
            OrderModel order = SerializeData.DeserializeObject<OrderModel>(prevData);

            if (!string.IsNullOrEmpty(data.Id)) order.Id = data.Id;
            
            // Seeded with the existing line objects so new scans are appended after them; this
            // list replaces order.Order.Items near the end.
            List<OrderItemModel>? orderItems = new List<OrderItemModel>(); //存储已存在orderItem
            
            // Stays fixed for the whole loop and decides whether scans set the order type or must
            // match it.
            bool noOrderItem = true;

            if (order.Order != null && order.Order.Items != null && order.Order.Items.Any())
            {
                foreach (OrderItemModel orderItemTmp in order.Order.Items)
                {
                    orderItems.Add(orderItemTmp);
                }

                noOrderItem = false;
            }

            bool isNewItemAdded = false;

            if (data.Order != null && data.Order.Items != null && data.Order.Items.Any())
            {
                foreach (OrderItemModel item in data.Order.Items)
                {
                    // With no existing lines, every scan overwrites OrderType, so the last scan's
                    // type wins; with existing lines, any scan of another type throws before
                    // anything is saved.
                    if (noOrderItem)
                    {
                        if (order.Order != null)
                            order.Order.OrderType = GetOrderType(item.ItemType);
                    }
                    else
                    {
                        if (order.Order != null && order.Order.OrderType != GetOrderType(item.ItemType))
                            throw new InvalidDataException("Order Type Not Match");
                    }
                    // Items without a barcode are skipped.
                    if (!string.IsNullOrEmpty(item.Barcode))
                    {
                        // Lookup order: item UPC, then exact SKU barcode, then, if enabled, a
                        // containment match.
                        MenuItems? menuItem = DB.Select<MenuItems>().Where(i => i.UPC == item.Barcode).IncludeMany<MenuItemUnit>(i => i.Units).ToOne(); //没填满MenuItems
                        MenuItemSku? menuItemSku = null;

                        if (menuItem == null)
                        {
                            menuItemSku = DB.Select<MenuItemSku>().Where(s => s.Barcode == item.Barcode).ToOne(); //没填满MenuItemSku
                            if (menuItemSku == null)
                            {
                                if (ParameterCache.IsBarcodeElasticsMatch == (sbyte)IsBarcodeElasticsMatch.Open)
                                {
                                    // Selects SKUs whose barcode occurs inside the scanned code,
                                    // e.g. scanning 0012345 also matches a SKU with barcode 12345.
                                    List<MenuItemSku> barcodeSku = DB.Select<MenuItemSku>().Where(s => item.Barcode!.Contains(s.Barcode)).ToList(); //没填满MenuItemSku
                                    if (!barcodeSku.Any())
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        List<MenuItems> br = new List<MenuItems>();
                                        foreach (MenuItemSku sku in barcodeSku)
                                        {
                                            // The returned SKU copies carry the scanned code
                                            // rather than their stored barcode.
                                            sku.Barcode = item.Barcode;
                                            MenuItems menuItemTmp = DB.Select<MenuItems>().Where(item => item.Id == sku.ItemId).IncludeMany<MenuItemUnit>(i => i.Units).ToOne();
                                            if (menuItemTmp.ItemSkus == null)
                                                menuItemTmp.ItemSkus = new List<MenuItemSku>();
                                            menuItemTmp.ItemSkus.Add(sku);
                                            br.Add(menuItemTmp);
                                        }
                                        order.BarcodeItems = br;
                                        // Early exit: the candidates go back in BarcodeItems. No
                                        // line is added, the order is not recalculated or saved,
                                        // and any later items in data are not processed.
                                        return order;
                                    }  // if (!barcodeSku.Any()) else
                                } // if IsBarcodeElasticsMatch
                                // No match and fuzzy matching is off, so this scan is dropped.
                                continue;
                            } // if (menuItemSku == null)
                            else
                            {
                                MenuItems? menuItemBySku = DB.Select<MenuItems>().Where(item => item.Id == menuItemSku.ItemId).IncludeMany<MenuItemUnit>(i => i.Units).ToOne();
                                menuItem = menuItemBySku;
                            }//if (menuItemSku == null) else
                        }
                        else
                        {
                            // For a UPC match the SKU is selected by ItemId alone, so it need not
                            // carry the scanned barcode.
                            menuItemSku = DB.Select<MenuItemSku>().Where(s => s.ItemId == menuItem.Id).ToOne();
                        }//if (menuItem == null) else

                        // Reached when a SKU's parent item or a UPC item's SKU is missing; the
                        // throw leaves Redis untouched.
                        if (menuItem == null || menuItemSku == null)
                            throw new InvalidDataException("Item Not Match");

                        if (!string.IsNullOrEmpty(menuItem.BottleDepositId)) //Bottle Deposit
                            menuItem.BottleDepositList = DB.Select<SettingBottleDeposit>().Where(item => item.Id == menuItem.BottleDepositId).ToOne();

                        //Category
                        var menuItemCategory = DB.Select<MenuCategoriesToItems>().Where(item => item.ItemId == menuItem.Id).ToOne();
                        // Without a category link, the category lookup below runs with an empty
                        // id.
                        if (menuItemCategory == null)
                        {
                            menuItemCategory = new MenuCategoriesToItems();
                            menuItemCategory.DepartmentId = "";
                            menuItemCategory.CategoryId = "";
                        }

                        MenuCategories? menuCategory = DB.Select<MenuCategories>(menuItemCategory.CategoryId).ToOne();

                        // The fallback gives empty DepartmentId and CategoryId on the new line.
                        if (menuCategory == null)
                        {
                            menuCategory = new MenuCategories();
                            menuCategory.DepartmentId = "";
                            menuCategory.Id = "";
                        }

                        //calculate Tax
                        List<MenuItemToTax> itemToTaxList = DB.Select<MenuItemToTax>().Where(item => item.ItemId == menuItem.Id).Include(m => m.ItemTax).ToList(); //没填满商品税

                        // Item-level taxes come first; category taxes are only used when the item
                        // has none.
                        List<OrderItemTax>? orderItemTaxes = new List<OrderItemTax>();

                        if (itemToTaxList.Any())
                        {
                            foreach (MenuItemToTax itemToTax in itemToTaxList)
                            {
                                OrderItemTax itemTaxTmp = new OrderItemTax();
                                // OrderItemId holds the tax link's Id, not the key of the line
                                // built below.
                                itemTaxTmp.OrderItemId = itemToTax.Id.ToString();
                                itemTaxTmp.ItemId = itemToTax.ItemId;
                                itemTaxTmp.OrderId = (data.Order == null) ? string.Empty : data.Order.Id;
                                // A link without a tax row is still added, with default Value and
                                // TaxId.
                                if (itemToTax.ItemTax != null)
                                {
                                    itemTaxTmp.Value = itemToTax.ItemTax.Value;
                                    itemTaxTmp.TaxId = itemToTax.ItemTax.Id;
                                }
                                
                                orderItemTaxes.Add(itemTaxTmp);
                            } //foreach
                        } //if

                        // Category taxes apply only when the scan is not flagged tax-free and the
                        // item has no tax links of its own.
                        if (item.IsTaxFree == 0 && !itemToTaxList.Any())
                        {
                            var CategoryToTaxList = DB.Select<MenuCategoryToTax>().Where(item => item.ItemId == menuCategory.Id).Include(m => m.CategoryTax).ToList();
                            if (CategoryToTaxList != null)
                            {
                                foreach (MenuCategoryToTax itemToTax in CategoryToTaxList)
                                {
                                    // Unlike the item-level loop, links without a tax row are
                                    // skipped here.
                                    if (itemToTax.CategoryTax == null)
                                        continue;

                                    OrderItemTax itemTaxTmp = new OrderItemTax();
                                    itemTaxTmp.OrderItemId = itemToTax.Id.ToString();
                                    itemTaxTmp.ItemId = itemToTax.ItemId;
                                    itemTaxTmp.OrderId = (data.Order == null) ? string.Empty : data.Order.Id;

                                    itemTaxTmp.Value = itemToTax.CategoryTax.Value;
                                    itemTaxTmp.TaxId = itemToTax.CategoryTax.Id;
                                    orderItemTaxes.Add(itemTaxTmp);
                                } //foreach
                            } //if 
                            // Copies the category's flag onto the scan, so a tax-free category
                            // makes the IsTaxFree choice below pick 1.
                            item.IsTaxFree = menuCategory.IsTaxFree;
                        } // if 

                        OrderItemModel orderItem = new OrderItemModel();

                        // Key comes from the current ticks; RedisKey comes from the Snowflake
                        // generator for this machine.
                        orderItem.Key = DateTime.Now.Ticks.ToString();
                        orderItem.RedisKey = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId); //如果是拆分或合并等操作留作操作标记

                        orderItem.Barcode = menuItemSku.Barcode;
                        orderItem.ItemType = menuItem.ItemType;
                        orderItem.SkuId = menuItemSku.Id;
                        orderItem.OrderId = (data.Order == null) ? string.Empty : data.Order.Id;
                        // For example, item Cola with SKU name 12oz gives Cola/12oz, and an empty
                        // SKU name gives Cola.
                        orderItem.Name = string.IsNullOrEmpty(menuItemSku.SkuName) ? menuItem.Name : menuItem.Name + "/" + menuItemSku.SkuName;
                        orderItem.Size = menuItem.Size;
                        orderItem.Price = menuItemSku.SkuPrice;
                        orderItem.SkuCode = menuItemSku.SkuCode;
                        // Each scan builds a fresh line with quantity 1 and appends it; nothing
                        // here merges it with an existing line for the same SKU.
                        orderItem.Quantity = 1;
                        orderItem.DepartmentId = menuCategory.DepartmentId;
                        orderItem.CategoryId = menuCategory.Id;
                        orderItem.ItemId = menuItem.Id;
                        orderItem.BrandId = menuItem.BrandId;
                        if (menuItem.BottleDepositList != null)
                            orderItem.BottleDepositName = menuItem.BottleDepositList.Name;
                        if (menuItem.BottleDepositList != null)
                            orderItem.BottleDeposit = menuItem.BottleDepositList.Value;
                        orderItem.IsCheckId = menuItem.IsCheckId;
                        orderItem.IsDiscountable = menuItem.IsDiscountable;
                        // The scan's EBT flag is used only when IsCustomEbt is 1.
                        orderItem.IsEbt = (item.IsCustomEbt == 1) ? item.IsEbt : menuItem.IsEbt;
                        // The scan's flag wins only when it is 1; a 0 falls back to the item's own
                        // flag.
                        orderItem.IsTaxFree = (item.IsTaxFree == 1) ? item.IsTaxFree : menuItem.IsTaxFree; //用户是否在前端修改免销售 item.IsTaxFree ：menuItem.IsTaxFree
                        orderItem.Total = item.Total;
                        orderItem.Taxes = orderItemTaxes;
                        orderItem.IsStock = menuItemSku.IsStock;
                        // New lines start in the Paid status.
                        orderItem.Status = (sbyte)OrderItemStatus.Paid;
                        orderItem.SkuCost = menuItemSku.SkuCost;
                        orderItem.Icon = menuItem.Icon;
                        orderItem.OverflowAmount = menuItem.OverflowAmount;
                        orderItem.Units = menuItem.Units;
                        orderItem.WeightUnit = item.WeightUnit;

                        // With several scans, SelectedKey ends as the RedisKey of the last line
                        // built.
                        order.SelectedKey = orderItem.RedisKey; //前端用来储存本次扫码来记录本次scroll

                        isNewItemAdded = true;

                        // CDP pricing needs both the account flag at 1 and a positive rate.
                        if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0)
                        {
                            GetCdpPrice(orderItem); //有成员，直接改变orderItme里面状态，是引用
                        }
                        //get promotion

                        var orderItemPromotion = DB.Select<PromotionItems>().Where(a => a.SkuId == orderItem.SkuId).Include(a => a.Promotion).ToList(a => a.Promotion);
                        orderItem.PromotionLists = orderItemPromotion;
                        orderItems.Add(orderItem);
                    }
                }
            }

            // If the cached order has no Order, the built lines are discarded; only IsNewItemAdded
            // and SelectedKey are saved.
            if (order.Order != null)
                order.Order.Items = orderItems;
            order.IsNewItemAdded = isNewItemAdded;

            // CalculateOrder runs only when lines exist, and its result replaces order.
            if (order.Order != null && order.Order.Items != null && order.Order.Items.Any())
                order = CalculateOrder(order); //计算每个orderItem总价

            // The expiry is reset on every successful call to RedisOrderSaveDays days from now.
            RedisDB.DB.Set(redisKey, order);
            RedisDB.DB.Expire(redisKey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));

            return order;
        }
    }
}
