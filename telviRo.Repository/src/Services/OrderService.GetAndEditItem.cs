/*
 * Turns scanned barcodes into priced order lines and applies line edits to an order cached in
 * Redis. GetItemByBarcode reads only MySQL. It resolves each barcode to a menu item and SKU, then
 * gathers the item's category, taxes and optional bottle deposit into a new OrderItemModel with
 * its own RedisKey. EditItem loads the cached order stored under RedisId and merges the request's
 * exchange items, items and lotteries into it, matching lines by RedisKey. Lines whose requested
 * quantity is zero are deleted from MySQL and from the cache. It then runs CalculateOrder and
 * writes the order back with a renewed expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using SnowflakeID;
using telviRo.Common.Helper;
using System.IO;
using CSRedis;
using telviRo.Repository.GlobalCache;
using FreeSql.Internal;
using Newtonsoft.Json;
using Flurl.Http;
using telviRo.ShareData;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {

        /// <summary>
        /// Builds a new OrderModel and never changes data. result.Order stays null when the request
        /// has no items. Barcodes that match neither an item UPC nor a SKU barcode are skipped
        /// without error, so the returned list can be shorter than the input.
        /// </summary>
        public OrderModel GetItemByBarcode(OrderModel data)
        {
            OrderModel result = new OrderModel();
            List<OrderItemModel> itemList = new List<OrderItemModel>();
            if (data?.Order?.Items != null && data.Order.Items.Any())
            {
                foreach (OrderItemModel item in data.Order.Items)
                {
                    if (!string.IsNullOrEmpty(item.Barcode))
                    {
                        MenuItems menuItem = null;
                        MenuItemSku menuItemSku = null;
                        // The item's UPC is checked first. Units are loaded with the item so they
                        // can be copied onto the line.
                        menuItem = MySqlORM.DB.Select<MenuItems>().Where(i => i.UPC == item.Barcode).IncludeMany(i => i.Units).ToOne();
                        if (menuItem == null)
                        {
                            // If no item has this UPC, the barcode is tried as a SKU barcode. A
                            // miss here moves on to the next barcode through continue.
                            menuItemSku = MySqlORM.DB.Select<MenuItemSku>().Where(s => s.Barcode == item.Barcode).ToOne();
                            if (menuItemSku == null)
                            {
                                continue;
                            }
                            menuItem = MySqlORM.DB.Select<MenuItems>().Where(item => item.Id == menuItemSku.ItemId).IncludeMany(i => i.Units).ToOne();
                        }
                        else
                        {
                            // When the UPC matched, the SKU is the first one found for that item.
                            // The line's Barcode therefore comes from that SKU and need not equal
                            // the scanned value.
                            menuItemSku = MySqlORM.DB.Select<MenuItemSku>().Where(s => s.ItemId == menuItem.Id).ToOne();
                        }
                        // This is reached when a SKU matched but no item has its ItemId. The
                        // exception ends the whole call, and lines already resolved in this
                        // request are discarded.
                        if (menuItem == null) throw new InvalidDataException("Item Not Match");
                        if (!string.IsNullOrEmpty(menuItem.BottleDepositId))
                        {
                            // The deposit record is fetched only when the item names one.
                            // Otherwise BottleDepositList stays as loaded and the line gets no
                            // BottleDeposit.
                            menuItem.BottleDepositList = MySqlORM.DB.Select<SettingBottleDeposit>().Where(item => item.Id == menuItem.BottleDepositId).ToOne();
                        }

                        // The first category link found for the item supplies both CategoryId and
                        // DepartmentId. An item with no link aborts the call.
                        MenuCategoriesToItems cateItem = MySqlORM.DB.Select<MenuCategoriesToItems>().Where(item => item.ItemId == menuItem.Id).ToOne();
                        if (cateItem == null) throw new InvalidDataException("Category Not Match");
                        MenuCategories menuCat = MySqlORM.DB.Select<MenuCategories>(cateItem.CategoryId).ToOne();

                        // Each item-to-tax link becomes one OrderItemTax that carries the tax's Id
                        // and Value. OrderItemId receives the link row's Id.
                        List<MenuItemToTax> itemTaxList = MySqlORM.DB.Select<MenuItemToTax>().Where(item => item.ItemId == menuItem.Id).Include(m => m.ItemTax).ToList();
                        List<OrderItemTax> orderTaxList = new List<OrderItemTax>();
                        foreach (MenuItemToTax tax in itemTaxList)
                        {
                            OrderItemTax taxItem = new OrderItemTax();
                            taxItem.OrderItemId = tax.Id.ToString();
                            taxItem.ItemId = tax.ItemId;
                            taxItem.OrderId = data.Order == null ? string.Empty : data.Order.Id;
                            taxItem.Value = tax.ItemTax.Value;
                            taxItem.TaxId = tax.ItemTax.Id;
                            orderTaxList.Add(taxItem);
                        }
                        OrderItemModel addItem = new OrderItemModel();
                        // Each line gets a fresh Snowflake code as its RedisKey, and EditItem
                        // later matches edits to cached lines by this key. Scanning the same
                        // barcode twice therefore gives two separate lines, not one line with
                        // quantity 2.
                        addItem.RedisKey = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId);
                        addItem.Barcode = menuItemSku.Barcode;
                        addItem.ItemType = menuItem.ItemType;
                        addItem.SkuId = menuItemSku.Id;
                        addItem.OrderId = data.Order == null ? string.Empty : data.Order.Id;
                        // The item name and SKU name are joined with no separator.
                        addItem.Name = $"{menuItem.Name}{menuItemSku.SkuName}";
                        addItem.Size = menuItem.Size;
                        addItem.Price = menuItemSku.SkuPrice;
                        addItem.Quantity = 1;
                        addItem.DepartmentId = menuCat.DepartmentId;
                        addItem.CategoryId = menuCat.Id;
                        addItem.ItemId = menuItem.Id;
                        addItem.BrandId = menuItem.BrandId;
                        addItem.IsCheckId = menuItem.IsCheckId;
                        addItem.IsDiscountable = menuItem.IsDiscountable;
                        // The request's own EBT flag wins only when IsCustomEbt equals 1. Any
                        // other value falls back to the item's IsEbt.
                        addItem.IsEbt = item.IsCustomEbt == 1 ? item.IsEbt : menuItem.IsEbt;
                        addItem.IsTaxFree = menuItem.IsTaxFree;
                        if (menuItem.BottleDepositList != null)
                            addItem.BottleDeposit = menuItem.BottleDepositList.Value;
                        // Quantity is always 1 here, so Total equals the SKU price. For example, a
                        // SKU priced 3.49 gives a Total of 3.49.
                        addItem.Total = addItem.Quantity * addItem.Price;
                        addItem.Taxes = orderTaxList;
                        addItem.OverflowAmount = menuItem.OverflowAmount;
                        addItem.Status = 1;
                        addItem.Units = menuItem.Units;
                        addItem.SkuCode = menuItemSku.SkuCode;
                        itemList.Add(addItem);
                    }
                }
                // result is newly created, so Order is null at this point. This line creates it,
                // and only when the request carried items.
                if (result.Order == null) result.Order = new OrderListModel();
                result.Order.Items = itemList;
            }

            return result;
        }

        /// <summary>
        /// If nothing is cached under RedisId, the request is returned unchanged with no
        /// recalculation and no write. Request lines whose RedisKey matches no cached line are
        /// ignored.
        /// </summary>
        public OrderModel EditItem(OrderModel data)
        {
            var isExist = CSRedisORM.DB.Exists(data.RedisId);
            if (!isExist) return data;

            string orderRedisKey = data.RedisId;
            string redisValue = CSRedisORM.DB.Get(data.RedisId);
            OrderModel orderCache = SerializeData.DeserializeObject<OrderModel>(redisValue);

            // Only a non-empty Id replaces the cached order's Id.
            if (!string.IsNullOrEmpty(data.Id)) orderCache.Id = data.Id;

            if (orderCache.Order?.ExchangeItems != null && orderCache.Order.ExchangeItems.Any())
            {
                List<OrderItemModel> exchangeRemoveList = new List<OrderItemModel>();
                // isSelectNextOne moves the selection to the line after a removed one. Take cached
                // lines A, B and C where the request sets B to quantity 0: when the loop reaches
                // C, SelectedKey becomes C. If the removed line is last, SelectedKey keeps its
                // earlier value. Removals are collected and applied after the loop, because
                // removing from a List while a foreach runs over it throws
                // InvalidOperationException.
                bool isSelectNextOne = false;
                foreach (OrderItemModel orderItem in orderCache.Order.ExchangeItems)
                {
                    if (isSelectNextOne)
                    {
                        orderCache.SelectedKey = orderItem.RedisKey;
                        isSelectNextOne = false;
                    }

                    if (data.Order?.ExchangeItems != null && data.Order.ExchangeItems.Any())
                    {
                        foreach (OrderItemModel dataOrderItem in data.Order.ExchangeItems)
                        {
                            if (dataOrderItem.RedisKey == orderItem.RedisKey)
                            {
                                if (dataOrderItem.Quantity == 0)
                                {
                                    isSelectNextOne = true;
                                    exchangeRemoveList.Add(orderItem);
                                }
                                else
                                {
                                    orderItem.DiscountValue = dataOrderItem.DiscountValue;
                                    orderItem.Quantity = dataOrderItem.Quantity;
                                    orderItem.Price = dataOrderItem.Price;
                                    orderItem.UnitId = dataOrderItem.UnitId;
                                    // Exchange lines get their Total recomputed through
                                    // GetItemTotal, and the value is also written back into the
                                    // request line. Regular items below take Total exactly as the
                                    // request sends it.
                                    orderItem.Total =dataOrderItem.Total= GetItemTotal(orderItem);
                                    orderCache.SelectedKey = orderItem.RedisKey;
                                    isSelectNextOne = false;
                                }
                            }
                        }
                    }
                }
                if (exchangeRemoveList.Any())
                {
                    foreach (OrderItemModel removeItem in exchangeRemoveList)
                    {
                        // A line with an Id is also deleted from the OrderItems table by that Id.
                        // A line without an Id is only dropped from the cached list.
                        if (!string.IsNullOrEmpty(removeItem.Id)) MySqlORM.DB.Delete<OrderItems>(removeItem.Id).ExecuteAffrows();
                        orderCache.Order.ExchangeItems.Remove(removeItem);
                    }
                }
            }

            // Regular items use the same merge and selection rules as exchange items. They
            // additionally copy Notes, IsDeposit and Units from the request.
            if (orderCache.Order?.Items != null && orderCache.Order.Items.Any())
            {
                List<OrderItemModel> removeList = new List<OrderItemModel>();
                bool isSelectNextOne = false;
                foreach (OrderItemModel orderItem in orderCache.Order.Items)
                {
                    if (isSelectNextOne)
                    {
                        orderCache.SelectedKey = orderItem.RedisKey;
                        isSelectNextOne = false;
                    }

                    if (data.Order?.Items != null && data.Order.Items.Any())
                    {
                        foreach (OrderItemModel dataOrderItem in data.Order.Items)
                        {
                            if (dataOrderItem.RedisKey == orderItem.RedisKey)
                            {
                                if (dataOrderItem.Quantity == 0)
                                {
                                    isSelectNextOne = true;
                                    removeList.Add(orderItem);
                                }
                                else
                                {
                                    orderItem.Notes = dataOrderItem.Notes;
                                    orderItem.DiscountValue = dataOrderItem.DiscountValue;
                                    orderItem.Quantity = dataOrderItem.Quantity;
                                    orderItem.Price = dataOrderItem.Price;
                                    orderItem.Total = dataOrderItem.Total;
                                    orderItem.IsDeposit = dataOrderItem.IsDeposit;
                                    orderItem.UnitId = dataOrderItem.UnitId;
                                    orderItem.Units = dataOrderItem.Units;
                                    orderCache.SelectedKey = orderItem.RedisKey;
                                    isSelectNextOne = false;
                                }
                            }
                        }
                    }

                }
                if (removeList.Any())
                {
                    foreach (OrderItemModel removeItem in removeList)
                    {
                        if (!string.IsNullOrEmpty(removeItem.Id)) MySqlORM.DB.Delete<OrderItems>(removeItem.Id).ExecuteAffrows();
                        orderCache.Order.Items.Remove(removeItem);
                    }
                }
            }

            // Lotteries follow the same matching by RedisKey and the same zero-quantity removal.
            // Deleted entries carrying an Id are removed from LotteryTransactions.
            if (orderCache.Order?.Lotteries != null && orderCache.Order.Lotteries.Any())
            {
                List<OrderLotteryModel> removeList = new List<OrderLotteryModel>();
                bool isSelectNextOne = false;
                foreach (OrderLotteryModel orderLottery in orderCache.Order.Lotteries)
                {
                    if (isSelectNextOne)
                    {
                        orderCache.SelectedKey = orderLottery.RedisKey;
                        isSelectNextOne = false;
                    }

                    if (data.Order?.Lotteries != null && data.Order.Lotteries.Any())
                    {
                        foreach (OrderLotteryModel dataOrderLottery in data.Order.Lotteries)
                        {
                            if (dataOrderLottery.RedisKey == orderLottery.RedisKey)
                            {
                                if (dataOrderLottery.Quantity == 0)
                                {
                                    isSelectNextOne = true;
                                    removeList.Add(orderLottery);
                                }
                                else
                                {
                                    orderLottery.Quantity = dataOrderLottery.Quantity;
                                    orderLottery.Price = dataOrderLottery.Price;
                                    orderLottery.Quantity = dataOrderLottery.Quantity;
                                    orderLottery.Total = dataOrderLottery.Total;
                                    orderCache.SelectedKey = orderLottery.RedisKey;
                                    isSelectNextOne = false;
                                }
                            }
                        }
                    }
                }
                if (removeList.Any())
                {
                    foreach (OrderLotteryModel removeItem in removeList)
                    {
                        if (!string.IsNullOrEmpty(removeItem.Id)) MySqlORM.DB.Delete<LotteryTransactions>(removeItem.Id).ExecuteAffrows();
                        orderCache.Order.Lotteries.Remove(removeItem);
                    }
                }
            }

            // The order is recalculated only after all three lists are merged, so the result
            // reflects both edited and removed lines.
            orderCache = CalculateOrder(orderCache, 0);

            // The order is stored back under the original key. The expiry is reset to
            // ParameterCache.RedisOrderSaveDays days on every edit, so an order that keeps being
            // edited stays cached.
            CSRedisORM.DB.Set(orderRedisKey, orderCache);
            CSRedisORM.DB.Expire(orderRedisKey, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return orderCache;
        }
    }
}
