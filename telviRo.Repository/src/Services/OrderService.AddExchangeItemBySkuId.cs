/*
 * Merges scanned exchange items into the order cached in Redis and writes the updated order back.
 * The cached order is loaded by RedisId and its existing exchange items are kept. Each incoming
 * item that carries a SkuId is rebuilt as a full line item from the MySQL SKU, item, category and
 * tax tables. When the cache holds no exchange items, incoming items set the order type; otherwise
 * every incoming item must match it. A non-empty result is recalculated, then saved with an expiry
 * taken from ParameterCache.
 */
using Dynamic.Json;
using FreeSql.Internal.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SnowflakeID;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.ShareData;
using static System.Net.Mime.MediaTypeNames;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {

        #region 交换
        /// <summary>
        /// 根据扫描项目的SKU 修改当前OrderModel里的 ExchangItem
        /// </summary>
        /// <param name="data">当前Order</param>
        /// <returns></returns>
        public OrderModel AddExchangeItemBySkuId(OrderModel data)
        {
            // If the key is missing, the input is returned unchanged and nothing is written to
            // Redis.
            if (!telviRo.Common.DB.CSRedisORM.DB.Exists(data.RedisId)) return data;
            var redisId = data.RedisId;
            var redisData = telviRo.Common.DB.CSRedisORM.DB.Get(data.RedisId);
            OrderModel redisOrder = SerializeData.DeserializeObject<OrderModel>(redisData);

            // The incoming Id replaces the cached one only when it is non-empty; otherwise the
            // cached Id is kept.
            if (!string.IsNullOrEmpty(data.Id))
                redisOrder.Id = data.Id; // 订单id can be null for redis add ,but cannot be null for update

            List<OrderItemModel> ExchangeItems = new List<OrderItemModel>();
            //如果已经选中的订单Redis里的Items没有一个在这个aItem更新的时候，就认为用户已经修改或者新增了一个itemt
            bool hasSelectedItem = true;
            // Cached exchange items are copied first, so newly built ones are appended after them.
            // Finding any of them clears hasSelectedItem, which switches the loop below from
            // setting the order type to checking it.
            if (redisOrder.Order.ExchangeItems != null && redisOrder.Order.ExchangeItems.Any())
            {
                foreach (OrderItemModel item in redisOrder.Order.ExchangeItems)
                {
                    ExchangeItems.Add(item);
                    hasSelectedItem = false;
                }
            }

            bool isNewItemAdded = false;
            if (data.Order.ExchangeItems != null && data.Order.ExchangeItems.Any())
            {
                foreach (OrderItemModel item in data.Order.ExchangeItems)
                {
                    if (hasSelectedItem)
                    {
                        // Nothing is compared in this branch, so with several incoming items the
                        // type of the last one is the one kept.
                        redisOrder.Order.OrderType = GetOrderType(item.ItemType);
                    }
                    else
                    {
                        if (redisOrder.Order.OrderType != GetOrderType(item.ItemType))
                        {
                            // Any item's type is checked here, even one without a SkuId. The throw
                            // happens before the Set call, so the cached order stays as it was.
                            throw new InvalidDataException("Order Type Not Match");
                        }
                    }

                    //如果传入的item带有skuid，则重新查询数据库信息并添加，否则不出来我item
                    if (!string.IsNullOrEmpty(item.SkuId))
                    {
                        // An unknown SkuId is skipped without an error, while a missing item or a
                        // missing category link below throws.
                        var menuItemSku = telviRo.Common.DB.MySqlORM.DB.Select<MenuItemSku>().Where(s => s.Id == item.SkuId).ToOne();
                        if (menuItemSku == null)
                        {
                            continue;
                        }

                        var menuItem = telviRo.Common.DB.MySqlORM.DB.Select<MenuItems>().Where(item => item.Id == menuItemSku.ItemId).ToOne();
                        if (menuItem == null)
                            throw new InvalidDataException("Item Not Match");

                        if (!string.IsNullOrEmpty(menuItem.BottleDepositId))
                        {
                            menuItem.BottleDepositList = telviRo.Common.DB.MySqlORM.DB.Select<SettingBottleDeposit>().Where(item => item.Id == menuItem.BottleDepositId).ToOne();
                        }

                        // ToOne takes a single mapping row, so an item linked to several
                        // categories is given just one of them.
                        var menuCategoriesToItems = telviRo.Common.DB.MySqlORM.DB.Select<MenuCategoriesToItems>().Where(item => item.ItemId == menuItem.Id).ToOne();
                        if (menuCategoriesToItems == null)
                            throw new InvalidDataException("Category Not Match");

                        var menuCategory = telviRo.Common.DB.MySqlORM.DB.Select<MenuCategories>(menuCategoriesToItems.CategoryId).ToOne();


                        List<MenuItemToTax> menuItemToTaxList = telviRo.Common.DB.MySqlORM.DB.Select<MenuItemToTax>().Where(item => item.ItemId == menuItem.Id).Include(m => m.ItemTax).ToList();
                        var taxs = new List<OrderItemTax>();
                        foreach (MenuItemToTax m in menuItemToTaxList)
                        {
                            // One tax row is built per item-to-tax mapping. Value and TaxId stay
                            // unset when Include loaded no tax for that mapping.
                            var tax = new OrderItemTax(); // this is for saving
                            tax.OrderItemId = m.Id.ToString();
                            tax.ItemId = m.ItemId;
                            tax.OrderId = data.Order == null ? string.Empty : data.Order.Id;
                            if (m.ItemTax != null)
                            {
                                tax.Value = m.ItemTax.Value;
                                tax.TaxId = m.ItemTax.Id;
                            }
                            taxs.Add(tax);
                        }


                        // Each built item gets a new Snowflake key and a quantity of 1. Its name
                        // joins the item and SKU names with no separator, so "Cola" and "500ml"
                        // give "Cola500ml". IsEbt takes the incoming flag only when IsCustomEbt is
                        // 1; otherwise it takes the menu item's value.
                        OrderItemModel model = new OrderItemModel()
                        {
                            RedisKey = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId),
                            Barcode = menuItemSku.Barcode,
                            ItemType = menuItem.ItemType,
                            SkuId = menuItemSku.Id,
                            OrderId = data.Order == null ? string.Empty : data.Order.Id,
                            Name = $"{menuItem.Name}{menuItemSku.SkuName}",
                            Size = menuItem.Size,
                            Price = menuItemSku.SkuPrice,
                            Quantity = 1,
                            SkuCode = menuItemSku.SkuCode,
                            DepartmentId = menuCategory.DepartmentId,
                            CategoryId = menuCategory.Id,
                            ItemId = menuItem.Id,
                            IsCheckId = menuItem.IsCheckId,
                            IsDiscountable = menuItem.IsDiscountable,
                            IsEbt = item.IsCustomEbt == 1 ? item.IsEbt : menuItem.IsEbt,
                            IsTaxFree = menuItem.IsTaxFree,
                        };
                        if (menuItem.BottleDepositList != null)
                            model.BottleDeposit = menuItem.BottleDepositList.Value;
                        // The computed total is also written back onto the incoming item, not just
                        // the new model.
                        model.Total = item.Total = GetItemTotal(model);
                        model.Taxes = taxs;
                        model.TotalQuantity = model.Quantity;
                        model.Status = 1;
                        // SelectedKey takes the incoming item's RedisKey, not the key generated
                        // for the new model.
                        redisOrder.SelectedKey = item.RedisKey; // for high light
                        isNewItemAdded = true;
                        // GetCdpPrice is called on the finished model, after Total and Taxes are
                        // set and just before it is appended.
                        GetCdpPrice(model);
                        ExchangeItems.Add(model);
                    }
                }
            }


            // The cached list is replaced by the merged list even when no new item was built.
            redisOrder.Order.ExchangeItems = ExchangeItems;
            redisOrder.IsNewItemAdded = isNewItemAdded;
            // CalculateOrder is called with 0 only when the merged list is non-empty.
            if (redisOrder.Order.ExchangeItems != null && redisOrder.Order.ExchangeItems.Any())
                redisOrder = this.CalculateOrder(redisOrder, 0); //force to recalculate, errors will happened before this function call if order type not match

            telviRo.Common.DB.CSRedisORM.DB.Set(redisId, redisOrder);
            // Each save resets the expiry to RedisOrderSaveDays days from now.
            telviRo.Common.DB.CSRedisORM.DB.Expire(redisId, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return redisOrder;
        }
        #endregion
    }
}
