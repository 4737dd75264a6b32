/*
 * Adds scanned exchange items to an order held in Redis and saves the recalculated order back
 * under the same key. The cached order is loaded and its existing exchange items are kept. Each
 * incoming barcode is resolved through the MySQL menu tables to an item, a SKU, a category, taxes
 * and an optional bottle deposit. Each match becomes a new order item with quantity 1 that is
 * appended to the list. CalculateOrder runs over the merged result before it is stored with a
 * fresh expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using FreeSql.DataAnnotations;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Data;
using telviRo.Common;
using telviRo.Common.Extensions;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using DB = telviRo.Common.DB;
using System.Net;
using System.Net.Sockets;
using System.Dynamic;
using MailKit.Net.Smtp;
using MailKit;
using MimeKit;
using System.Security.AccessControl;
using Flurl.Http;
using Newtonsoft.Json;
using System.Text.Unicode;
using Newtonsoft.Json.Linq;
using SnowflakeID;
using System.Net.Http;
using System.Data.SqlTypes;
using System.Text.Json;
using System.Text.Json.Serialization;
using ClosedXML.Excel;
using static System.Net.WebRequestMethods;
using Newtonsoft.Json.Converters;
using telviRo.ShareData;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
        #region AddExchangeItemByBarcode

        /// <summary>
        /// Only the barcode, ItemType, IsCustomEbt, IsEbt and RedisKey of each incoming exchange
        /// item are read. Everything else about a new item comes from the database.
        /// </summary>
        public OrderModel AddExchangeItemByBarcode(OrderModel data)
        {
            // With no cached order under RedisId, the caller's model is returned as is and nothing
            // is written.
            if (!DB.CSRedisORM.DB.Exists(data.RedisId))
            {
                return data;
            }

            var redisId = data.RedisId;
            var dataInfo = DB.CSRedisORM.DB.Get(data.RedisId);
            var orderInfo = SerializeData.DeserializeObject<OrderModel>(dataInfo);
            // A non-empty Id from the caller replaces the cached one. An empty Id keeps the cached
            // value.
            if (!string.IsNullOrEmpty(data.Id))
            {
                orderInfo.Id = data.Id;
            }
            
            // Existing exchange items are copied first, so new items are appended after them
            // rather than replacing them.
            var exchangeItems = new List<OrderItemModel>();
            var isInitialLoad = true;

            if (orderInfo.Order.ExchangeItems != null && orderInfo.Order.ExchangeItems.Any())
            {
                foreach (var oldexitem in orderInfo.Order.ExchangeItems)
                {
                    exchangeItems.Add(oldexitem);
                }
                // With items already present, the order type is fixed, and every later item is
                // checked against it instead of setting it.
                isInitialLoad = false;
            }
            
            var isNewItemAdded = false;

            if (data.Order.ExchangeItems != null && data.Order.ExchangeItems.Any())
            {                
                foreach (var item in data.Order.ExchangeItems)
                {
                    // On a first load each item in the batch assigns OrderType without comparing.
                    // After a batch of two, the second item's type is the one kept.
                    if (isInitialLoad == true)
                    {
                        orderInfo.Order.OrderType = GetOrderType(item.ItemType);
                    }
                    else
                    {
                        if(orderInfo.Order.OrderType != GetOrderType(item.ItemType))
                        {
                            // Throwing here aborts the whole call before the Redis write, so no
                            // item from this batch is saved.
                            throw new InvalidDataException("Order Type Not Match");
                        }
                    }

                    // Items without a barcode add nothing, but their type was already set or
                    // checked above.
                    if (!string.IsNullOrEmpty(item.Barcode))
                    {
                        // A match on the item's UPC comes first. Otherwise a SKU barcode is looked
                        // up, and the item is reached through that SKU's ItemId.
                        var menuItem = DB.MySqlORM.DB.Select<MenuItems>().Where(i => i.UPC == item.Barcode).ToOne();
                        MenuItemSku? menuItemSku = null;
                        if (menuItem == null)
                        {
                            menuItemSku = DB.MySqlORM.DB.Select<MenuItemSku>().Where(s => s.Barcode == item.Barcode).ToOne();
                            if (menuItemSku == null)
                            {
                                // A barcode matching neither a UPC nor a SKU is skipped silently.
                                continue;
                            }
                            menuItem = DB.MySqlORM.DB.Select<MenuItems>().Where(item => item.Id == menuItemSku.ItemId).ToOne();
                        }
                        else
                        {
                            // For a UPC match the SKU is the first one linked to the item, not one
                            // chosen by barcode.
                            menuItemSku = DB.MySqlORM.DB.Select<MenuItemSku>().Where(s => s.ItemId == menuItem.Id).ToOne();
                        }
                        // Reached when a SKU's ItemId points to no menu item.
                        if (menuItem == null)
                            throw new InvalidDataException("Item Not Match");

                        if (!string.IsNullOrEmpty(menuItem.BottleDepositId))
                        {
                            // The deposit record is only loaded when the item names one.
                            // BottleDeposit below becomes zero otherwise.
                            menuItem.BottleDepositList = DB.MySqlORM.DB.Select<SettingBottleDeposit>().Where(item => item.Id == menuItem.BottleDepositId).ToOne();
                        }

                        var category = DB.MySqlORM.DB.Select<MenuCategoriesToItems>().Where(item => item.ItemId == menuItem.Id).ToOne();
                        // Only the first category link is used; an item with no link aborts the
                        // call.
                        if (category == null)
                            throw new InvalidDataException("Category Not Match");

                        var menuCate = DB.MySqlORM.DB.Select<MenuCategories>(category.CategoryId).ToOne();

                        List<MenuItemToTax> menuItemToTaxes = DB.MySqlORM.DB.Select<MenuItemToTax>().Where(item => item.ItemId == menuItem.Id).Include(m => m.ItemTax).ToList();
                        List<OrderItemTax> orderItemTax = new List<OrderItemTax>();
                        // Each tax link becomes one OrderItemTax whose OrderItemId holds the
                        // link's id. Value and TaxId stay unset when the included tax record is
                        // missing.
                        foreach (MenuItemToTax menuItemToTax in menuItemToTaxes)
                        {
                            OrderItemTax orderItemTaxbind = new OrderItemTax();
                            orderItemTaxbind.OrderItemId = menuItemToTax.Id.ToString();
                            orderItemTaxbind.ItemId = menuItemToTax.ItemId;
                            orderItemTaxbind.OrderId = orderInfo.Order == null ? string.Empty : orderInfo.Order.Id;

                            if (menuItemToTax.ItemTax != null)
                            {
                                orderItemTaxbind.Value = menuItemToTax.ItemTax.Value;
                                orderItemTaxbind.TaxId = menuItemToTax.ItemTax.Id;
                            }
                            orderItemTax.Add(orderItemTaxbind);
                        }

                        // Barcode comes from the SKU, so a UPC scan stores the SKU's barcode. Name
                        // joins item and SKU names with no separator, so "Cola" and "12oz" give
                        // "Cola12oz". IsEbt takes the caller's flag only when IsCustomEbt is 1.
                        // Total comes from GetItemTotal over a copy built from the same values and
                        // is also written back onto the incoming item.
                        var orderitem = new OrderItemModel()
                        {
                            RedisKey = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId),
                            Barcode = menuItemSku.Barcode,
                            ItemType = menuItem.ItemType,
                            SkuId = menuItemSku.Id,
                            OrderId = orderInfo.Order == null ? string.Empty : orderInfo.Order.Id,
                            Name = $"{menuItem.Name}{menuItemSku.SkuName}",
                            Size = menuItem.Size,
                            Price = menuItemSku.SkuPrice,
                            Quantity = 1,
                            SkuCode = menuItemSku.SkuCode,
                            DepartmentId = menuCate.DepartmentId,
                            CategoryId = menuCate.Id,
                            ItemId = menuItem.Id,
                            IsCheckId = menuItem.IsCheckId,
                            IsDiscountable = menuItem.IsDiscountable,
                            IsEbt = item.IsCustomEbt == 1 ? item.IsEbt : menuItem.IsEbt,
                            IsTaxFree = menuItem.IsTaxFree,
                            BottleDeposit = menuItem.BottleDepositList == null ? decimal.Zero : menuItem.BottleDepositList.Value,
                            Total = item.Total = GetItemTotal(new OrderItemModel
                            {

                                Barcode = menuItemSku.Barcode,
                                ItemType = menuItem.ItemType,
                                SkuId = menuItemSku.Id,
                                OrderId = orderInfo.Order == null ? string.Empty : orderInfo.Order.Id,
                                Name = $"{menuItem.Name}{menuItemSku.SkuName}",
                                Size = menuItem.Size,
                                Price = menuItemSku.SkuPrice,
                                Quantity = 1,
                                SkuCode = menuItemSku.SkuCode,
                                DepartmentId = menuCate.DepartmentId,
                                CategoryId = menuCate.Id,
                                ItemId = menuItem.Id,
                                IsCheckId = menuItem.IsCheckId,
                                IsDiscountable = menuItem.IsDiscountable,
                                IsEbt = menuItem.IsEbt,
                                IsTaxFree = menuItem.IsTaxFree,
                                Taxes = orderItemTax,
                            }),
                            Taxes = orderItemTax,
                            TotalQuantity = 1,
                            Status = (sbyte)OrderItemStatus.Create
                        };

                        // SelectedKey takes the incoming item's RedisKey, not the key generated
                        // above. With several matched items, the last one wins.
                        orderInfo.SelectedKey = item.RedisKey;
                        isNewItemAdded = true;

                        // GetCdpPrice runs after Total was computed, before the item joins the
                        // list.
                        GetCdpPrice(orderitem);

                        exchangeItems.Add(orderitem);
                    }
                }
            }
            // The merged list, old items followed by new ones, replaces the cached list.
            orderInfo.Order.ExchangeItems = exchangeItems;
            orderInfo.IsNewItemAdded = isNewItemAdded;

            // CalculateOrder is skipped when the merged list is empty.
            if (orderInfo.Order.ExchangeItems != null && orderInfo.Order.ExchangeItems.Any())
                orderInfo = CalculateOrder(orderInfo);

            // The order is written back even when no barcode matched, and each write restarts its
            // lifetime at RedisOrderSaveDays days.
            DB.CSRedisORM.DB.Set(redisId, orderInfo);
            DB.CSRedisORM.DB.Expire(redisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            
            return orderInfo;
        }

        #endregion
    }
}
