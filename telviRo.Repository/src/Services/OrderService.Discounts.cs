/*
 * Computes the discount layers of an order in place: manual order and per-item discounts, customer
 * loyalty promotions, store promotions and coupons. Promotions and coupons share one path:
 * SplitPromotionItems expands lines into single units and stores them in Redis under
 * "promotion_items_" plus RedisId. The caller reads them back, ranks the distinct promotions or
 * coupons by rule size, and hands each one the still-unbound units through PromotionService or
 * CouponService. MergePromotionItems then folds units sharing a Key back into lines, and the Redis
 * key is deleted. Fixed-amount manual discounts are scaled by 1 + CdpRate when the ParameterCache
 * cash and CDP switches allow it.
 */
using CSRedis;
using FreeSql.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SnowflakeID;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using telviRo.Common;
using telviRo.Common.DB;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Enum;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using telviRo.ShareData;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
        /// <summary>
        /// 折扣订单 
        /// </summary>
        private void DiscountOrder(OrderModel orderModel)
        {
            var order = orderModel.Order;
            if (order == null) return;
            // An order with no items has its DiscountValue cleared, so it drops into the
            // zero-discount branch below.
            if (!order.Items.Any()) order.DiscountValue = null; ;
            if (string.IsNullOrEmpty(order.DiscountValue))
            {
                order.OrderDiscount = decimal.Zero;
            }
            else
            {
                decimal discountValue = 0;
                // A percentage string applies to the whole order Total. The value from
                // GetNumPercentage is multiplied in directly, without the division by 100 that the
                // loyalty code uses.
                if (HelperFunctions.IsPercentage(order.DiscountValue))
                {
                    decimal percentage = HelperFunctions.GetNumPercentage(order.DiscountValue);
                    discountValue = order.Total * percentage;
                }
                else
                {
                    // Any other string is read as a fixed amount; decimal.Parse throws
                    // FormatException if it is not numeric.
                    discountValue = decimal.Parse(order.DiscountValue);


                    // When the cash-discount switch, the CDP account switch and a positive CdpRate
                    // are all set, the amount is scaled for an IsItemPriceWithCdp of 0 or 1, e.g.
                    // 5 with CdpRate 0.05 becomes 5.25. Any other IsItemPriceWithCdp value leaves
                    // it as is.
                    if (ParameterCache.IsDiscountForCash == 1)
                    {
                        if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > decimal.Zero)
                        {
                            if (ParameterCache.IsItemPriceWithCdp == 0)
                            {
                                discountValue *= decimal.One + ParameterCache.CdpRate;
                            }
                            if (ParameterCache.IsItemPriceWithCdp == 1)
                            {
                                discountValue *= decimal.One + ParameterCache.CdpRate;
                            }
                        }
                    }



                }
                // EBT lines count at Total + Tax - Discount, and that share of the order is kept
                // out of reach of the order discount.
                var ebtTotal = orderModel.Order.Items.Where(i => i.IsEbt == 1).Sum(i => i.Total + i.Tax - i.Discount);
                // Caps the discount at the non-EBT part, e.g. Total 50 with one EBT line of Total
                // 20, Tax 0, Discount 2 gives ebtTotal 18, so a discount of 40 is cut to 32.
                if (discountValue > order.Total - ebtTotal)
                {
                    discountValue = order.Total - ebtTotal;
                }
                order.OrderDiscount = discountValue;
            }
        }


        /// <summary>
        /// Walks every line: non-discountable lines lose any discount, and discountable lines with
        /// a DiscountValue are recomputed by DiscountItem. Discountable lines without a
        /// DiscountValue keep their current Discount. Returns the same model it was given.
        /// </summary>
        private OrderModel DiscountOrderItems(OrderModel orderModel)
        {
            if (orderModel.Order.Items == null || !orderModel.Order.Items.Any()) return orderModel;
            foreach (var item in orderModel.Order.Items)
            {
                // A null IsDiscountable counts as not discountable.
                if ((item.IsDiscountable ?? 0) == 0)
                {
                    item.Discount = decimal.Zero;
                    continue;
                }
                else if (!string.IsNullOrEmpty(item.DiscountValue)) DiscountItem(item);
            }
            return orderModel;
        }
        /// <summary>
        /// 单品折扣
        /// </summary>
        /// <param name="item">折扣的item</param>
        private void DiscountItem(OrderItemModel item)
        {
            // Repeats the discountable check so that a direct call on a non-discountable item
            // leaves it untouched.
            if ((item.IsDiscountable ?? 0) == 0) return;
            var discountDetail = new OrderItemDiscountModel();
            decimal discount;
            if (HelperFunctions.IsPercentage(item.DiscountValue))
            {
                decimal percentage = HelperFunctions.GetNumPercentage(item.DiscountValue);
                // A percentage applies to the line Total, not to the unit price.
                discount = item.Total * percentage;
            }
            else
            {
                // A fixed value is per unit, e.g. "2" on a line of Quantity 3 gives 6.
                discount = decimal.Parse(item.DiscountValue) * item.Quantity;
                // Unlike the order-level discount, CDP scaling here happens only when
                // IsItemPriceWithCdp is 0.
                if (ParameterCache.IsDiscountForCash == 1)
                {
                    if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > decimal.Zero)
                    {
                        if (ParameterCache.IsItemPriceWithCdp == 0)
                        {
                            discount *= decimal.One + ParameterCache.CdpRate;
                        }
                    }
                }
            }

            item.Discount = discount;
            // A zero or negative result removes the item discount entirely, so no detail record is
            // kept for it.
            if (discount <= decimal.Zero)
            {

                item.DiscountDetail = null;
                item.DiscountValue = null;
                item.Discount = decimal.Zero;
            }
            else
            {
                // The detail snapshot holds the computed amount together with the original
                // DiscountValue string.
                discountDetail.RedisKey = item.RedisKey;
                discountDetail.DiscountValue = item.DiscountValue;
                discountDetail.Name = item.Name;
                discountDetail.Total = discount;
                item.DiscountDetail = discountDetail;
            }
        }

        /// <summary>
        /// Applies the customer's loyalty promotions to each eligible line and to the order totals.
        /// Every line is reset first, so values left from an earlier run never survive, even when
        /// the method returns early.
        /// </summary>
        private OrderModel LoyaltyPromotionItems(OrderModel orderModel)
        {
            // These order-level totals are rebuilt from scratch on each call.
            orderModel.Order.LoyaltyDiscount = decimal.Zero;
            orderModel.Order.SalesPointRate = decimal.Zero;
            if (orderModel.Order != null && orderModel.Order.Items != null)
            {
                foreach (var item in orderModel.Order.Items)
                {
                    item.IsLoyaltyTaxFree = (sbyte)0;
                    item.LoyaltyPromotionDiscount = decimal.Zero;
                    item.LoyaltyPromotionLists = null;
                }
            }
            // Without a customer id, items, a loaded Customer or its LoyaltyPromotions list, the
            // reset values stand and nothing is applied.
            if (orderModel.Order == null ||
            orderModel.Order.CustomerId == null ||
            orderModel.Order.Items == null ||
            !orderModel.Order.Items.Any() ||
            orderModel.Order.Customer == null ||
            orderModel.Order.Customer.LoyaltyPromotions == null)
            {
                return orderModel;
            }

            foreach (var item in orderModel.Order.Items)
            {
                // Non-discountable lines get no loyalty benefit.
                if ((item.IsDiscountable ?? 0) == 0) continue;
                // For staff customers, a line that already carries a store promotion discount is
                // skipped, so the two benefits do not stack.
                if (item.PromotionDiscount > decimal.Zero && orderModel.Order.Customer.IsStaff == 1)
                {
                    continue;
                }
                item.LoyaltyPromotionDiscount = decimal.Zero;
                item.LoyaltyPromotionLists = new List<LoyaltyPromotions>();

                // Every promotion is tried on every eligible line. Several DISCOUNT promotions add
                // up, and unknown types are ignored.
                foreach (var promo in orderModel.Order.Customer.LoyaltyPromotions)
                {
                    switch ((LoyaltyEnum.PromotionType)promo.Type)
                    {
                        case LoyaltyEnum.PromotionType.DISCOUNT:
                            // The percentage is taken either from a "%" string or from a plain
                            // number.
                            decimal percentage = HelperFunctions.IsPercentage(promo.Data) ? HelperFunctions.GetNum(promo.Data, '%') : Convert.ToDecimal(promo.Data);
                            // The same amount goes on the line and on the order total. For
                            // example, if GetNum yields 10, then Price 4.00 and Quantity 3 add
                            // 4.00 * 10 / 100 * 3 = 1.20.
                            item.LoyaltyPromotionDiscount += item.Price * percentage / (100m) * item.Quantity;
                            orderModel.Order.LoyaltyDiscount += item.Price * percentage / (100m) * item.Quantity;
                            item.LoyaltyPromotionLists.Add(promo);
                            break;
                        case LoyaltyEnum.PromotionType.POINT:
                            // The POINT rate is order-wide and is reassigned for each eligible
                            // line, so the last POINT promotion processed wins.
                            decimal sales = HelperFunctions.GetNum(promo.Data, '%');
                            orderModel.Order.SalesPointRate = sales;
                            break;
                        case LoyaltyEnum.PromotionType.TAX_FREE:
                            // Any positive rate marks the line as loyalty tax free; the rate
                            // itself is not stored.
                            decimal taxRate = HelperFunctions.GetNum(promo.Data, '%');
                            if (taxRate > decimal.Zero) item.IsLoyaltyTaxFree = (sbyte)1;

                            break;
                    }
                }
            }

            return orderModel;
        }

        /// <summary>
        /// 把itemType转化为订单类型
        /// </summary>
        /// <param name="itemType">店内items</param>
        /// <returns> [未完成 0 POS    未完成 1 购物车    未完成 2 购物车扫码    3 网站    已完成 6 柜台 ]</returns>
        private short GetOrderType(int itemType)
        {
            // Item types 0, 1, 2 and any unlisted value map to order type 0; only 3 and 6 pass
            // through unchanged.
            switch (itemType)
            {
                case 0: return 0;
                case 1: return 0;
                case 2: return 0;
                case 3: return 3;
                case 6: return 6;
                default: return 0;
            }
        }
        private OrderModel DiscountPromotionItems(OrderModel orderModel)
        {
            // Runs only when the order has at least one item; otherwise the model comes back
            // unchanged.
            if (orderModel.Order != null && orderModel.Order.Items != null && orderModel.Order.Items.Any())
            {
                //拆分订单的item
                SplitPromotionItems(orderModel);
                // Reads back the unit list that SplitPromotionItems just stored. Deserializing
                // gives a separate set of objects from orderModel.Order.Items, and those objects
                // are the ones the promotions work on.
                string promotionList = CSRedisORM.DB_SYNC.Get("promotion_items_" + orderModel.RedisId);
                List<OrderItemModel> itemLists = JsonConvert.DeserializeObject<List<OrderItemModel>>(promotionList);


                List<PromotionLists> newPromotions = new List<PromotionLists>();

                // Collects each distinct promotion once by Id across all units.
                foreach (var item in itemLists)
                {
                    if (item?.PromotionLists != null)
                    {
                        foreach (var promotionItem in item.PromotionLists)
                        {
                            if (promotionItem != null && !newPromotions.Any(p => p.Id == promotionItem.Id))
                            {
                                newPromotions.Add(promotionItem);
                            }
                        }
                    }
                }
                List<Dictionary<string, string>> promotionDictionaryLists = new List<Dictionary<string, string>>();


                foreach (var item in newPromotions)
                {
                    Dictionary<string, string> promotionDictionary = new Dictionary<string, string>();
                    RuleDetail json = JsonConvert.DeserializeObject<RuleDetail>(item.RuleDetail);
                    Rules rule = json.Rules;
                    // Type "1" promotions are treated as having no "get" part, so they rank by Buy
                    // alone.
                    if (item.Type == "1")
                    {
                        rule.Get = 0;
                    }
                    promotionDictionary.Add("promotionId", item.Id.ToString());
                    // Larger groups are applied first, with ties broken by larger Get. A
                    // buy-2-get-1 deal (sum 3) therefore runs before a plain buy-2 promotion (sum
                    // 2).
                    promotionDictionary.Add("discountItemGroupSum", (rule.Buy + rule.Get).ToString());
                    promotionDictionary.Add("discountItemGroupGet", rule.Get.ToString());
                    promotionDictionaryLists.Add(promotionDictionary);
                }
                // Sort the list of dictionaries based on the "discountItemGroupSum" and "discountItemGroupGet" values
                promotionDictionaryLists = promotionDictionaryLists
                    .OrderByDescending(p => int.Parse(p["discountItemGroupSum"]))
                    .ThenByDescending(p => int.Parse(p["discountItemGroupGet"]))
                    .ToList();




                // Iterate through the sorted list
                foreach (var promotionItem in promotionDictionaryLists)
                {

                    // The list holds references into itemLists, so any changes PromotionService
                    // makes to these units show up in itemLists.
                    var promotion = newPromotions.Find(i => i.Id.ToString() == promotionItem["promotionId"]);
                    string promotionId = promotionItem["promotionId"];
                    // Filter a subset of orderItemLists where PromotionLists contains the promotion id
                    List<OrderItemModel> filteredOrderItemLists = itemLists
                        .Where(i => i.PromotionLists != null && i.PromotionLists.Any(p => p.Id.ToString() == promotionId) && !i.PromotionBinded)
                        .ToList();

                    // Use the filtered subset of OrderItemModel as a parameter to create the PromotionService
                    PromotionService promotionService = new PromotionService(filteredOrderItemLists, promotionItem);
                    // Apply the promotion logic
                    promotionService.AddPromotionForItem(promotion);

                }

                // Folds the units back into lines and then removes the temporary Redis entry. If
                // an exception is thrown before this, the entry is left to its one-day expiry.
                orderModel.Order.Items = MergePromotionItems(itemLists);
                CSRedisORM.DB_SYNC.Del("promotion_items_" + orderModel.RedisId);
                return orderModel;
            }
            else
            {
                return orderModel;
            }

        }
        /// <summary>
        /// Groups units by Key, keeping the first unit seen as the line. Quantity and
        /// PromotionDiscount are summed, and Promotion lists are joined without duplicate Ids. For
        /// example, three units with Key K and PromotionDiscount 1, 1, 0 become one line with
        /// Quantity 3 and PromotionDiscount 2. All other fields, including CouponDiscount, come
        /// from the first unit.
        /// </summary>
        private List<OrderItemModel> MergePromotionItems(List<OrderItemModel> itemLists)
        {
            Dictionary<string, OrderItemModel> itemDictionary = new Dictionary<string, OrderItemModel>();

            foreach (var item in itemLists)
            {
                // A unit with no Key gets a fresh Snowflake id, so it stays a line of its own.
                if (string.IsNullOrEmpty(item.Key)) item.Key = SnowflakeIDGenerator.GetCodeString(1);
                string key = item.Key;

                // 如果字典中已经包含相同的键，则合并数量和促销折扣
                if (itemDictionary.ContainsKey(key))
                {
                    itemDictionary[key].Quantity += item.Quantity;
                    itemDictionary[key].PromotionDiscount += item.PromotionDiscount;
                    // Adds only the promotions whose Id the kept line does not already hold.
                    var promotion = item.Promotion?.Where(p => !itemDictionary[key].Promotion.Any(dp => dp.Id == p.Id)).ToList();
                    if (promotion != null)
                    {
                        itemDictionary[key].Promotion.AddRange(promotion);
                    }

                }
                else
                {
                    // 如果字典中不存在相同的键，则直接将item添加到字典中
                    itemDictionary[key] = item;
                }
            }

            // 将字典值转换为列表，得到最终结果
            var mergedList = itemDictionary.Values.ToList();
            return mergedList;
        }

        /// <summary>
        /// Expands every line with Quantity above 1 into single-unit copies and resets promotion
        /// and coupon state on all units. The expanded list replaces Order.Items and is also stored
        /// in Redis for one day. Returns the RedisId used in the key, or an empty string when there
        /// is nothing to split.
        /// </summary>
        private string SplitPromotionItems(OrderModel orderModel)
        {
            if (orderModel.Order == null || orderModel.Order.Items == null) return "";
            List<OrderItemModel> itemLists = new List<OrderItemModel>();  // 在循环外部创建一个新的列表
            foreach (OrderItemModel item in orderModel.Order.Items)
            {
                if (item.Quantity > 1)
                {

                    // A line of Quantity 3 becomes three copies with Quantity 1. Each copy keeps
                    // the original Key, which lets MergePromotionItems rejoin them.
                    for (int i = 0; i < item.Quantity; i++)
                    {
                        var newItem = new OrderItemModel
                        {
                            Id = item.Id,
                            Key = item.Key,
                            ExchangeItemId = item.ExchangeItemId,
                            ItemType = item.ItemType,
                            OrderId = item.OrderId,
                            Name = item.Name,
                            Notes = item.Notes,
                            Icon = item.Icon,
                            Price = item.Price,
                            SkuCost = item.SkuCost,
                            Weight = item.Weight,
                            WeightUnit = item.WeightUnit,
                            Tax = item.Tax,
                            Quantity = 1,
                            UnitId = item.UnitId,
                            TotalQuantity = item.TotalQuantity,
                            ItemCdp = item.ItemCdp,
                            ItemRawCdp = item.ItemRawCdp,
                            Total = item.Total,
                            DiscountValue = item.DiscountValue,
                            Discount = item.Discount,
                            CouponBinded = false,       
                            CouponDiscount = decimal.Zero,
                            CouponDiscountableItemLeft = 1,
                            PromotionDiscountableItemLeft = 1,
                            PromotionBinded = false,
                            PromotionBuyAndGetBinded = false,
                            PromotionDiscount = decimal.Zero,
                            LoyaltyPromotionDiscount = item.LoyaltyPromotionDiscount,
                            CouponOrderDiscount = item.CouponOrderDiscount,      
                            OverflowAmount = item.OverflowAmount,
                            PromotionOrderDiscount = item.PromotionOrderDiscount,
                            DepartmentId = item.DepartmentId,
                            CategoryId = item.CategoryId,
                            ItemId = item.ItemId,
                            Abbreviation = item.Abbreviation,
                            BottleDeposit = item.BottleDeposit,
                            BottleDepositName = item.BottleDepositName,
                            BottleDepositAmount = item.BottleDepositAmount,
                            IsCheckId = item.IsCheckId,
                            IsDiscountable = item.IsDiscountable,
                            IsEbt = item.IsEbt,
                            RedisKey = item.RedisKey,
                            IsTaxFree = item.IsTaxFree,
                            IsDeposit = item.IsDeposit,
                            IsLoyaltyTaxFree = item.IsLoyaltyTaxFree,
                            SkuId = item.SkuId,
                            SkuCode = item.SkuCode,
                            Barcode = item.Barcode,
                            Sort = item.Sort,
                            IsStock = item.IsStock,
                            Status = item.Status,
                            IsEbtPaid = item.IsEbtPaid,
                            RefundQuantity = item.RefundQuantity,
                            RefundedQuantity = item.RefundedQuantity,
                            ExchangedQuantity = item.ExchangedQuantity,
                            RefundAmount = item.RefundAmount,
                            IsFullRefund = item.IsFullRefund,
                            IsCustomEbt = item.IsCustomEbt,
                            IsUpdateBarcode = item.IsUpdateBarcode,
                            IsNotNewExchange = item.IsNotNewExchange,
                            Units = item.Units,
                            Languages = item.Languages,
                            Promotion = null,
                            LoyaltyPromotionLists = item.LoyaltyPromotionLists,
                            ItemSku = item.ItemSku,
                            Taxes = item.Taxes,
                            Printers = item.Printers,
                            DiscountDetail = item.DiscountDetail,
                            Unit = item.Unit,
                            Coupons = item.Coupons,
                            PromotionLists = item.PromotionLists

                        };

                        itemLists.Add(newItem);
                    }
                }

                else
                {
                    //重设IsDiscountableItemLift防止重调用POS
                    item.PromotionDiscountableItemLeft = 1;
                    // Single-unit lines are reset in place, so binding flags and discounts from an
                    // earlier pass do not block or double the next one.
                    item.PromotionBinded = false;
                    item.PromotionBuyAndGetBinded = false;
                    item.PromotionDiscount = decimal.Zero;
                    item.Promotion = null;
                    item.CouponDiscountableItemLeft = 1;
                    item.CouponBinded = false; 
                    item.CouponDiscount = decimal.Zero;
                    item.Coupon = null;
                    itemLists.Add(item);  // 添加原始的 item 到列表

                }

            }

            // Order.Items now holds one entry per unit until the caller merges them back.
            orderModel.Order.Items = itemLists;

            string promotionSessionId = orderModel.RedisId;
            // The key is built from RedisId, so two runs on the same order share and overwrite one
            // entry.
            CSRedisORM.DB_SYNC.Set("promotion_items_" + promotionSessionId, itemLists);
            CSRedisORM.DB_SYNC.Expire("promotion_items_" + promotionSessionId, TimeSpan.FromDays(1));

            return promotionSessionId;
        }
        /// <summary>
        /// Returns the per-unit discount for an item under a promotion rule, or 0 when the
        /// promotion type or rule type matches none of the branches. Buy, and Buy + Get for deals,
        /// must be non-zero, or decimal division throws DivideByZeroException.
        /// </summary>
        public decimal CalculateDiscountValue(OrderItemModel item, Rules rules, PromotionLists promotion)
        {
            decimal discount = default;

            decimal price = item.Price;
            if (promotion.Type == ((int)PromotionEnum.PromotionType.PROMOTION).ToString())
            {
                if (rules.Type == ((int)PromotionEnum.PromotionRule.FIXED_PERCENTAGE))
                {
                    // For example, a price of 8 at a Value of 25 percent gives 2.
                    discount = price * rules.Value / 100m;
                }
                if (rules.Type == ((int)PromotionEnum.PromotionRule.FIXED_PRICE))
                {
                    // A bundle price is spread over the Buy units, e.g. Value 5 with Buy 2 gives
                    // 2.50 per unit.
                    discount = rules.Value / rules.Buy;
                }
                if (rules.Type == ((int)PromotionEnum.PromotionRule.LAST_ITEM_DISCOUNT))
                {
                    // The bundle price is taken off Buy full-price units, e.g. Buy 3, price 4 and
                    // Value 10 give (12 - 10) / 3 = 0.6667 per unit.
                    discount = (rules.Buy * price - rules.Value) / rules.Buy;
                }
            }
            else if ((promotion.Type == ((int)PromotionEnum.PromotionType.DEALS).ToString()))
            {
                if (rules.Type == ((int)PromotionEnum.PromotionRule.FIXED_PERCENTAGE))
                {
                    // For deals, the discount on the Get units is spread over the whole group,
                    // e.g. Get 1, Buy 2, price 6 and Value 50 give 1 * 3 / 3 = 1 per unit.
                    discount = rules.Get * (price * rules.Value / 100m) / (rules.Get + rules.Buy);
                }
                if (rules.Type == ((int)PromotionEnum.PromotionRule.FIXED_PRICE))
                {
                    // For example, Get 1, Value 3 and Buy 2 give 1 per unit.
                    discount = rules.Get * rules.Value / (rules.Get + rules.Buy);
                }
                if (rules.Type == ((int)PromotionEnum.PromotionRule.LAST_ITEM_DISCOUNT))
                {
                    // The Get units are sold at Value, and the saving is spread over the group,
                    // e.g. Get 1, price 6, Value 2 and Buy 2 give 4 / 3 per unit.
                    discount = rules.Get * (price - rules.Value) / (rules.Buy + rules.Get);
                }
            }
            return discount;
        }
        /// <summary>
        /// Follows the same split, rank, apply and merge path as DiscountPromotionItems, but for
        /// coupons. It also needs Order.Coupons to be non-null before doing anything.
        /// </summary>
        private OrderModel DiscountCouponItems(OrderModel orderModel)
        {
            if (orderModel.Order != null && orderModel.Order.Coupons != null && orderModel.Order.Items != null && orderModel.Order.Items.Any())
            {
                //拆分订单的item
                SplitPromotionItems(orderModel);
                // Shares the same Redis key as the promotion pass, so the two passes must not
                // overlap for one order.
                string promotionList = CSRedisORM.DB_SYNC.Get("promotion_items_" + orderModel.RedisId);
                List<OrderItemModel> itemLists = JsonConvert.DeserializeObject<List<OrderItemModel>>(promotionList);


                List<CouponLists> newCoupons = new List<CouponLists>();

                foreach (var item in itemLists)
                {
                    if (item?.Coupons != null)
                    {
                        foreach (var couponItem in item.Coupons)
                        {
                            if (couponItem != null && !newCoupons.Any(p => p.Id == couponItem.Id))
                            {
                                newCoupons.Add(couponItem);
                            }
                        }
                    }
                }
                List<Dictionary<string, string>> couponDictionaryLists = new List<Dictionary<string, string>>();


                foreach (var item in newCoupons)
                {
                    Dictionary<string, string> couponDictionary = new Dictionary<string, string>();
                    RuleDetail json = JsonConvert.DeserializeObject<RuleDetail>(item.RuleDetail);
                    Rules rule = json.Rules;
                    if (item.Type == "1")
                    {
                        rule.Get = 0;
                    }
                    couponDictionary.Add("couponId", item.Id.ToString());
                    couponDictionary.Add("discountItemGroupSum", (rule.Buy + rule.Get).ToString());
                    couponDictionary.Add("discountItemGroupGet", rule.Get.ToString());
                    couponDictionaryLists.Add(couponDictionary);
                }
                // Sort the list of dictionaries based on the "discountItemGroupSum" and "discountItemGroupGet" values
                couponDictionaryLists = couponDictionaryLists
                    .OrderByDescending(p => int.Parse(p["discountItemGroupSum"]))
                    .ThenByDescending(p => int.Parse(p["discountItemGroupGet"]))
                    .ToList();




                // Iterate through the sorted list
                foreach (var couponItem in couponDictionaryLists)
                {

                    var coupon = newCoupons.Find(i => i.Id.ToString() == couponItem["couponId"]);
                    string couponId = couponItem["couponId"];
                    // Filter a subset of orderItemLists where Coupons contains the coupon id
                    List<OrderItemModel> filteredOrderItemLists = itemLists
                        .Where(i => i.Coupons != null && i.Coupons.Any(c => c.Id.ToString() == couponId) && !i.CouponBinded)
                        .ToList();

                    // Use the filtered subset of OrderItemModel as a parameter to create the CouponService
                    CouponService couponService = new CouponService(filteredOrderItemLists, couponItem);
                    // Apply the coupon logic
                    couponService.AddCouponForItem(coupon);

                }

                // Merging sums only Quantity, PromotionDiscount and Promotion, so each merged line
                // keeps the coupon fields of its first unit.
                orderModel.Order.Items = MergePromotionItems(itemLists);
                CSRedisORM.DB_SYNC.Del("promotion_items_" + orderModel.RedisId);
                return orderModel;
            }
            else
            {
                return orderModel;
            }

        }
        /// <summary>
        /// Counts approved sale amounts paid by cash, credit or debit. When that total is positive,
        /// it writes the POINT loyalty rule's data onto the first such transaction's details.
        /// </summary>
        private void ReturnLoyalty(RefundItemModel orderModel)
        {
            int[] tenderTypes = new int[] {
                    (int)PaymentEnum.TenderType.CASH,
                    (int)PaymentEnum.TenderType.CREDIT,
                    (int)PaymentEnum.TenderType.DEBIT
                    };
            // Only transactions with TransType 1 and Status 1 count, and TenderType is converted
            // to an int before the tender check.
            var transactions = orderModel.Transactions.Where(a => tenderTypes.Contains(Convert.ToInt32(a.TenderType))).Where(a => a.TransType == 1).Where(t => t.Status == 1).ToList();
            var redeemTotal = transactions.Sum(a => a.ApproveAmount);
            // A positive sum means at least one transaction matched, so transactions[0] exists
            // inside this block.
            if (redeemTotal > decimal.Zero)
            {
                var loyalty = DB.Select<LoyaltyRules>().ToList();
                // All loyalty rules are loaded and the first one named "POINT" is used; without
                // such a rule nothing is written.
                LoyaltyRules itemRule = loyalty.Where(r => r.Name == "POINT").FirstOrDefault();
                if (itemRule != null)
                {
                    // JObject.Parse throws if the rule's Data is not a JSON object.
                    JObject json = JObject.Parse(itemRule.Data);
                    // The update replaces TxItems on every detail row of that transaction, inside
                    // a database transaction.
                    DB.Transaction(() =>
                    {
                        DB.Update<TransactionDetails>().Where(a => a.TransId == transactions[0].Id)
                         .Set(d => d.TxItems, json.ToString()).ExecuteAffrows();
                    });
                }
            }

        }





        /// <summary>
        /// 获取商品总价（total）
        /// </summary>
        /// <param name="orderItem"></param>
        /// <returns></returns>
        private decimal GetItemTotal(OrderItemModel orderItem)
        {
            // Computes a line total from Price and Quantity according to ItemType.
            decimal total = 0;
            switch (orderItem.ItemType)
            {
                case ((int)ItemEnum.ItemType.NORMAL):
                    total = orderItem.Price * orderItem.Quantity;
                    break;
                case ((int)ItemEnum.ItemType.WEIGHT):
                    // Weighed items also multiply by Weight, e.g. 2.99 * 1.5 * 2 = 8.97.
                    total = orderItem.Price * orderItem.Weight * orderItem.Quantity;
                    break;
                case ((int)ItemEnum.ItemType.CUSTOM):
                    total = orderItem.Price * orderItem.Quantity;
                    break;
                case ((int)ItemEnum.ItemType.LIMIT_DISCOUNT):
                    total = orderItem.Price * orderItem.Quantity;
                    break;
                case ((int)ItemEnum.ItemType.SALE_DISCOUNT):
                    // A sale-discount line uses Price alone, whatever its Quantity.
                    total = orderItem.Price;
                    break;
                default:
                    total = orderItem.Price * orderItem.Quantity;
                    break;
            }
            return total;
        }
        /// <summary>
        /// 获取商品实际单价（price）
        /// </summary>
        /// <param name="orderItem"></param>
        /// <returns></returns>
        private decimal SetItemPrice(OrderItemModel orderItem)
        {
            // Returns the effective unit price without changing the item: Price * Weight for
            // weighed items, and Price for all other types.
            decimal price = 0;
            switch (orderItem.ItemType)
            {
                case ((int)ItemEnum.ItemType.WEIGHT):
                    price = orderItem.Price * orderItem.Weight;
                    break;

                default:
                    price = orderItem.Price;
                    break;
            }

            return price;
        }

    }


}
