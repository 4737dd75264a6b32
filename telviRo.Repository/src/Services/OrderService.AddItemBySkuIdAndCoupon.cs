/*
 * Adds menu SKUs and coupons to an in-progress order that is kept as a serialized OrderModel in
 * Redis under data.RedisId. Both methods follow the same path: load the cart, change it from MySQL
 * data, run CalculateOrder, then write it back and reset its expiry. AddItemBySkuId builds each
 * new order line from the SKU, its menu item, its category, and tax and promotion links. AddCoupon
 * checks a coupon code and reattaches the coupons linked to each line's SKU. If either method
 * throws, the stored cart is left unchanged, because the Redis write comes last.
 */
using FreeSql.Internal;
using SnowflakeID;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telviRo.Common;
using DB = telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.ShareData;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
public OrderModel AddItemBySkuId(OrderModel data) {

            // If no cart exists under the key, the caller's model is returned as it is and nothing
            // is created.
            if (!DB.CSRedisORM.DB.Exists(data.RedisId)) {
                return data;
            }

            string redis = data.RedisId;
            string strings = DB.CSRedisORM.DB.Get(data.RedisId);
            OrderModel md = SerializeData.DeserializeObject<OrderModel>(strings);
            // A non-empty Id from the caller replaces the stored one. An empty Id keeps the stored
            // value.
            if (!string.IsNullOrEmpty(data.Id))
                md.Id = data.Id;
            // Existing lines are copied first, so new lines are appended after them. A cart that
            // already has lines counts as an existing order.
            List<OrderItemModel> itms = new List<OrderItemModel>();
            bool isNewOrder = true;
            if (md.Order != null && md.Order.Items != null && md.Order.Items.Any())
            {
                foreach (OrderItemModel i in md.Order.Items)
                {
                    itms.Add(i);
                }
                isNewOrder = false;
            }
            bool isNewItemAdded = false;
            if (data.Order != null && data.Order.Items != null && data.Order.Items.Any()) {
                foreach (OrderItemModel item in data.Order.Items) {
                    // isNewOrder does not change inside the loop. For a new order, each incoming
                    // item sets the order type in turn, and the last item's type wins. For an
                    // existing order, any item whose type differs from the stored order type
                    // throws.
                    if (isNewOrder)
                    {
                        if (md.Order != null)
                            md.Order.OrderType = GetOrderType(item.ItemType);
                    }
                    else
                    {
                        if(md.Order != null)
                         if (md.Order.OrderType != GetOrderType(item.ItemType))
                            throw new InvalidDataException("Order Type Not Match");
                    }
                    // Items with no SkuId are skipped without adding a line.
                    if (item != null && !string.IsNullOrEmpty(item.SkuId)) {
                        var list = DB.MySqlORM.DB.Select<MenuItemSku>()
                                .Where(s => s.Id == item.SkuId).ToOne();
                        var menuItem = DB.MySqlORM.DB.Select<MenuItems>()
                            .Where(item=>item.Id == list.ItemId)
                            .IncludeMany(item => item.Units)
                            .Include(b=>b.BottleDepositList)
                            .ToOne();
                        if (menuItem == null)
                        {
                            throw new InvalidDataException("Item Not Match");
                        }

                        // If the item has no category link, a placeholder with empty ids is used
                        // so the category lookup and the line fields can still go ahead.
                        MenuCategoriesToItems menuCategoryToItem = DB.MySqlORM.DB.Select <MenuCategoriesToItems>()
                                .Where(item => item.ItemId == menuItem.Id).ToOne();
                        if(menuCategoryToItem == null)
                        {
                            menuCategoryToItem = new MenuCategoriesToItems(){
                                DepartmentId = "",
                                CategoryId = "",
                            };
                        }
                        
                        // The category is selected by primary key. If none is found, a placeholder
                        // with empty DepartmentId and Id is used.
                        MenuCategories menuCategory = DB.MySqlORM.DB.Select<MenuCategories>(menuCategoryToItem.CategoryId)
                            .ToOne();
                            
                        if(menuCategory == null)
                        {
                            menuCategory = new MenuCategories(){
                                DepartmentId = "",
                                Id = "",
                            };
                        }

                        List<MenuItemToTax> itemTaxes = DB.MySqlORM.DB.Select<MenuItemToTax>()
                            .Where(item => item.ItemId == menuItem.Id)
                            .Include(m=>m.ItemTax)
                            .ToList();
                            
                        // Item-level tax links come first. Rows whose ItemTax did not load are
                        // skipped.
                        List <OrderItemTax> orderItemTaxes = new List<OrderItemTax>();
                        if(itemTaxes.Any())
                        {
                            foreach (MenuItemToTax i in itemTaxes)
                            {
                                if (i.ItemTax == null)
                                {
                                    continue;
                                }
                                else
                                {
                                    OrderItemTax j = new OrderItemTax();
                                    // OrderItemId holds the id of the tax link row, not the key of
                                    // the new order line.
                                    j.OrderItemId = i.Id.ToString();
                                    j.ItemId = i.ItemId;
                                j.OrderId = data.Order == null ? string.Empty : data.Order.Id;
                                    j.Value = i.ItemTax.Value;
                                    j.TaxId = i.ItemTax.Id;
                                    orderItemTaxes.Add(j);
                                }
                            }
                        }
                        // Category taxes are read only when the caller did not mark the item
                        // tax-free and the item has no tax link rows at all. Rows that were
                        // skipped because ItemTax was null still count as links. For example, one
                        // link row with a null ItemTax gives no taxes and no category fallback.
                        if (item.IsTaxFree == 0 && !itemTaxes.Any())
                        {
                            // The category's Id is matched against the ItemId column of the
                            // category-tax link.
                            List<MenuCategoryToTax> categoryTaxes = DB.MySqlORM.DB.Select<MenuCategoryToTax>()
                                .Where(item => item.ItemId == menuCategory.Id)
                                .Include(m=>m.CategoryTax)
                                .ToList();
                            if (categoryTaxes != null)
                            {
                                foreach (MenuCategoryToTax categoryToTax in categoryTaxes)
                                {
                                    if (categoryToTax.CategoryTax == null)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        OrderItemTax j = new OrderItemTax();
                                        j.OrderItemId = categoryToTax.Id.ToString();
                                        j.ItemId = categoryToTax.ItemId;
                                        j.OrderId = data.Order == null ? string.Empty : data.Order.Id;
                                        j.Value = categoryToTax.CategoryTax.Value;
                                        j.TaxId = categoryToTax.CategoryTax.Id;
                                        orderItemTaxes.Add(j);
                                    }
                                }
                            }
                            // The caller's IsTaxFree flag is replaced by the category's flag. The
                            // line built below keeps it only if it equals 1; otherwise the menu
                            // item's flag is used.
                            item.IsTaxFree = menuCategory.IsTaxFree;
                        }

                        // Each SKU adds a new line with quantity 1. An existing line for the same
                        // SKU is not merged. Key comes from the current tick count and RedisKey
                        // from the snowflake generator for this machine. Name joins the item and
                        // SKU names, so "Cola" and "Can" give "Cola/Can". IsEbt follows the caller
                        // only when IsCustomEbt is 1.
                        OrderItemModel junk = new OrderItemModel
                        {
                            Key = DateTime.Now.Ticks.ToString(),
                            RedisKey = SnowflakeIDGenerator.GetCodeString(SharedCache.MachineId),
                            Barcode = list.Barcode,
                            ItemType = menuItem.ItemType,
                            SkuId = list.Id,
                            SkuCode = list.SkuCode,
                        OrderId = data.Order == null ? string.Empty : data.Order.Id,
                                Name = string.IsNullOrEmpty(list.SkuName) ? menuItem.Name : 
                            menuItem.Name + "/" + list.SkuName,
                        Size = menuItem.Size,
                        Price = list.SkuPrice,
                        Quantity = 1,
                        DepartmentId = menuCategory.DepartmentId,
                        CategoryId = menuCategory.Id,
                        ItemId = menuItem.Id,
                        BrandId = menuItem.BrandId,
                        BottleDepositName = menuItem.BottleDepositList == null ? null : menuItem.BottleDepositList.Name,
                        BottleDeposit = menuItem.BottleDepositList == null ? 0 : menuItem.BottleDepositList.Value,
                        IsCheckId = menuItem.IsCheckId,
                        IsDiscountable = menuItem.IsDiscountable,
                        IsEbt = item.IsCustomEbt == 1 ? item.IsEbt : menuItem.IsEbt,
                        IsTaxFree = item.IsTaxFree == 1 ? item.IsTaxFree : menuItem.IsTaxFree,
                        Total = item.Total,
                        Taxes = orderItemTaxes,
                        IsStock = list.IsStock,
                        Status = 1,
                        SkuCost = (decimal)list.SkuCost,
                        Icon = menuItem.Icon,
                        OverflowAmount = menuItem.OverflowAmount,
                        Units = menuItem.Units,
                        Weight = item.Weight,
                        WeightUnit = item.WeightUnit

                    };

                        // After the loop, SelectedKey points at the last line added in this call.
                        md.SelectedKey = junk.RedisKey;
                        isNewItemAdded = true;
                        // Alternate pricing is applied only when the account flag is 1 and the
                        // rate is above zero.
                        if(ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > decimal.Zero) {
                            GetCdpPrice(junk);
                        }
                        // The promotions linked to the SKU are attached to the line so
                        // CalculateOrder can use them.
                        junk.PromotionLists = DB.MySqlORM.DB.Select<Pos.Entity.PromotionItems>()
                            .Where(a => a.SkuId == item.SkuId)
                            .Include(a => a.Promotion)
                            .ToList(a => a.Promotion);

                        itms.Add(junk);

                    }

                }
            }
            // Without an Order object the merged lines have nowhere to go and are dropped.
            if(md.Order != null)
            md.Order.Items = itms;
            md.IsNewItemAdded = isNewItemAdded;
            // The order is recalculated only when it has lines. An empty cart is saved without
            // recalculation.
            if (md.Order != null && md.Order.Items != null && md.Order.Items.Any())
                md = CalculateOrder(md,0);
            // The cart is written back under the same key, and the Expire call then sets how many
            // days it is kept.
            DB.CSRedisORM.DB.Set(redis, md, -1);
            DB.CSRedisORM.DB.Expire(redis, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return md;
        }

public OrderModel AddCoupon(OrderModel data) {
            // An unknown key or a request without an Order returns the caller's model without any
            // change.
            if (!DB.CSRedisORM.DB.Exists(data.RedisId) || data.Order == null) {
                return data;
            }

            string redis = data.RedisId;
            string strings = DB.CSRedisORM.DB.Get(data.RedisId);
            OrderModel md = SerializeData.DeserializeObject<OrderModel>(strings);
            // When no coupon code is given, the block is skipped and the order is only
            // recalculated with the caller's SelectedKey.
            if (md.Order != null && data.Order.CouponCode != null) {
                if (md.Order.Coupons == null)
                    md.Order.Coupons = new List<CouponLists>();
                // The code is matched without regard to case, and only active coupons (Status 1)
                // are found.
                var coupon = DB.MySqlORM.DB.Select<CouponLists>()
                    .Where(c => c.Code.ToUpper() == data.Order.CouponCode.ToUpper())
                    .Where(c => c.Status == 1)
                    .IncludeMany(a => a.CouponItem)
                    .ToOne();

                // The coupon found here is used only to check the code and its dates. It is not
                // added to md.Order.Coupons.
                if (coupon == null)
                    throw new InvalidDataException("Invalid Coupon");

                // Each line's coupon list is replaced by every coupon linked to its SKU, whichever
                // code was entered.
                foreach (OrderItemModel item in md.Order.Items)
                {
                    var sku = DB.MySqlORM.DB.Select<CouponItems>().Where(a => a.SkuId == item.SkuId).Include(a=>a.Coupon).ToList(a=>a.Coupon);
                    item.Coupons = sku;
                }

                // A start date equal to the current time is also rejected. Because these checks
                // come after the lines are changed but before the save, a failing coupon leaves
                // the stored cart unchanged.
                if (coupon.StartDate != null && coupon.StartDate >= DateTime.Now)
                    throw new InvalidDataException("Invalid Coupon");
                if (coupon.ExpiredDate != null && coupon.ExpiredDate < DateTime.Now)
                    throw new InvalidDataException("Coupon Expired");

            }
            // Unlike AddItemBySkuId, the selection comes from the caller, and CalculateOrder runs
            // even when the cart has no lines.
            md.SelectedKey = data.SelectedKey;
            md = CalculateOrder(md, 0);
            DB.CSRedisORM.DB.Set(redis, md, -1);
            DB.CSRedisORM.DB.Expire(redis, TimeSpan.FromDays(ParameterCache.RedisOrderSaveDays));
            return md;
        }
    }
}
