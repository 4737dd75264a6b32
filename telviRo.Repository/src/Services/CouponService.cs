/*
 * Applies one coupon at a time to an order's items by adding to each item's CouponDiscount,
 * attaching the coupon to its Coupon list and marking it CouponBinded. The constructor keeps only
 * usable items and sorts them by ascending price, so every allocation loop below fills the
 * cheapest units first. AddCouponForItem calls SetCoupon, which checks the coupon's dates, weekday
 * Period and rule JSON, stores the parsed rule and hands off to RegularCoupon or BuyAndGetCoupon
 * by coupon type. Prices are divided by the rate from IsDiscountForCashApplied before comparisons,
 * and discounts are multiplied back by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common;
using telviRo.Entity;
using telviRo.Model;
using Newtonsoft.Json;
using telviRo.Repository.GlobalCache;

namespace telviRo.Repository.Services
{
    public class CouponService
    {
        public List<OrderItemModel> ItemList { get; set; }
        public bool IsCdpOrder { get; set; }
        /// <summary>
        /// Set by SetCoupon and read by both rule methods. Each coupon overwrites it, while changes
        /// to the items persist across coupons applied through the same instance.
        /// </summary>
        private RuleDetail RuleDetail { get; set; }
        public Dictionary<string, string> CouponItem { get; set; }
        public CouponService(List<OrderItemModel> itemList,Dictionary<string, string> couponItem)
        {
            // Keeps every item that is unbound or has CouponDiscountableItemLeft above zero; a
            // bound item with 0 left is dropped.
            ItemList = itemList.Where(item => !item.CouponBinded || (item.CouponBinded && item.CouponDiscountableItemLeft > 0)).OrderBy(item => item.Price).ToList();
            CouponItem = couponItem;
        }
        public List<OrderItemModel> AddCouponForItem(CouponLists coupon)
        {
            if (coupon == null) return ItemList;
            SetCoupon(coupon);

            return ItemList;
        }
        public void SetCoupon(CouponLists coupon)
        {
            RuleDetail ruleDetail;

            // #3344 fee coupon cannot use before coupon start use date
            if (coupon.StartDate != null && coupon.StartDate > DateTime.Now)
                return;

            // #3344 fee coupon cannot use after coupon expired date
            if (coupon.ExpiredDate != null && coupon.ExpiredDate < DateTime.Now)
                return;

            if (coupon.RuleDetail == null)
                return;

            if (coupon.Period != null)
            {
                DateTime dt = DateTime.Today;
                // DayOfWeek numbers Sunday as 0. Adding 6 modulo 7 renumbers Monday as 0 through
                // Sunday as 6, which is the key looked up in the Period dictionary. For example,
                // Sunday gives (0+6)%7 = 6 and Tuesday gives (2+6)%7 = 1.
                int IsToday = ((int)dt.DayOfWeek + 6) % 7;
                var dicPeriod = JsonConvert.DeserializeObject<Dictionary<int, bool>>(coupon.Period);
                // A weekday is blocked only when its key is present and mapped to false; a missing
                // key lets the coupon through.
                if (coupon.Period != null && dicPeriod.ContainsKey(IsToday) && !dicPeriod[IsToday]) return;
            }

            // Must be stored before dispatch, because both rule methods read the rule from this
            // property rather than from a parameter.
            ruleDetail = JsonConvert.DeserializeObject<RuleDetail>(coupon.RuleDetail);
            this.RuleDetail = ruleDetail;

            // Only Type "1" and "2" are handled; any other value leaves the items unchanged.
            if (coupon.Type == "1")
            {
                RegularCoupon(coupon);
            }

            if (coupon.Type == "2")
            {
                BuyAndGetCoupon(coupon);
            }
        }
        /// <summary>
        /// Discounts whole groups of Rules.Buy units. Each Rules.Type branch rounds the unit count
        /// down to a multiple of Buy, caps the group count by Limit, requires ItemList's Total to
        /// reach Min, then walks the price-sorted items spreading the grouped units across them.
        /// Unlike BuyAndGetCoupon, these branches never reduce CouponDiscountableItemLeft.
        /// </summary>
        private void RegularCoupon(CouponLists coupon)
        {
            // Counts discountable units, not items.
            var itemCount = ItemList.Where(item => !item.CouponBinded || (item.CouponBinded && item.CouponDiscountableItemLeft > 0)).Sum(i => i.CouponDiscountableItemLeft);
            if (itemCount == 0) return;
            if (RuleDetail.Rules == null) return;

            #region
       
            if (RuleDetail.Rules.Type == 1)
            {
                // Drops units that cannot complete a group; for example, 7 units with Buy 3 gives
                // 7 - 7%3 = 6. A Buy of 0 throws DivideByZeroException. temp holds the units still
                // to place, and loop holds the units already placed.
                var itemCount2 = itemCount - (itemCount % RuleDetail.Rules.Buy);
                var temp = itemCount2;
                var loop = 0;
                if (itemCount2 == 0) return;
                int value = itemCount2/ RuleDetail.Rules.Buy;

                // Limit caps the number of groups. With 6 units and Buy 3 there are 2 groups; a
                // limit of 1 shrinks both temp and itemCount2 to 3 units.
                if (RuleDetail.Limit is not null && RuleDetail.Limit.Status)
                {
                    int limit = Convert.ToInt32(RuleDetail.Limit.Value);
                    if (limit < value)
                    {
                        value = limit;
                        temp = Math.Min(temp, value * RuleDetail.Rules.Buy);
                        itemCount2 = Math.Min(itemCount2, value * RuleDetail.Rules.Buy);
                    }
                }

                // Falling short of Min skips the coupon entirely, before any item is changed.
                if (RuleDetail.Min is not null && RuleDetail.Min.Status)
                {
                    decimal totalAmount = RuleDetail.Min.Value;
                   if (totalAmount > ItemList.Sum(i => i.Total)) return;
                }
                foreach (var item in ItemList)
                {
                    var itemCount3 = item.CouponDiscountableItemLeft;
                    if (temp > 0)
                    {
                        var curCount = temp;
                        // getCount is this item's share of the counted units, measured from the
                        // running position loop. Trace with Buy 3 and 6 units over items with 2, 2
                        // and 3 left. The first gets min(2, 6) = 2. At loop 2 the second gets
                        // min(2, 2*3-2) = 2. At loop 4 the third gets min(3, (2-1)*3-1) = 2,
                        // totalling 6.
                        var getCount = Math.Min(itemCount3, (((curCount + loop) / RuleDetail.Rules.Buy) - (loop / RuleDetail.Rules.Buy)) * RuleDetail.Rules.Buy - loop % RuleDetail.Rules.Buy);
                        // Dividing by the rate and multiplying back by it leaves Rules.Value / 100
                        // of getCount units at the item's price, up to decimal rounding.
                        item.CouponDiscount += getCount * item.Price / IsDiscountForCashApplied() * (RuleDetail.Rules.Value / 100) * IsDiscountForCashApplied();
                        if (item.Coupon == null)
                        {
                            item.Coupon = new List<CouponLists>();
                        }
                        if (!item.Coupon.Any(c => c.Id == coupon.Id))
                        {
                            item.Coupon.Add(coupon);
                        }
                        item.CouponBinded = true;
                        // temp falls by the item's whole left count, not by getCount. Once temp
                        // reaches zero or below, later items are skipped.
                        temp -= itemCount3;
                        loop = itemCount2 - temp;
                    }
                }
            }
            #endregion
            #region ---- 满减 总价满m$，优惠折扣数量 * d
            if (RuleDetail.Rules.Type == 2)
            {
                var itemCount2 = itemCount - (itemCount % RuleDetail.Rules.Buy);
                var temp = itemCount2;
                var loop = 0;
                if (itemCount2 == 0) return;
                int value = itemCount2 / RuleDetail.Rules.Buy;
                if (RuleDetail.Limit is not null && RuleDetail.Limit.Status)
                {
                    int limit = Convert.ToInt32(RuleDetail.Limit.Value);
                    if (limit < value)
                    {
                        value = limit;
                        temp = Math.Min(temp, value * RuleDetail.Rules.Buy);
                        itemCount2 = Math.Min(itemCount2, value * RuleDetail.Rules.Buy);
                    }
                }

                if (RuleDetail.Min is not null && RuleDetail.Min.Status)
                {
                    decimal totalAmount = RuleDetail.Min.Value;
                    if (totalAmount > ItemList.Sum(i => i.Total)) return;
                }
                foreach (var item in ItemList)
                {
                    var itemCount3 = item.CouponDiscountableItemLeft;
                    if (temp > 0)
                    {
                        var curCount = Math.Min(itemCount3, temp);
                        // Counts the groups of Buy that complete within this item, so a group
                        // spanning two items is credited where it ends. With Buy 3 and items of 2
                        // and 4 units, the first gets 2/3 - 0 = 0 and the second gets (2+4)/3 -
                        // 2/3 = 2.
                        var getCount = ((curCount + loop) / RuleDetail.Rules.Buy - loop / RuleDetail.Rules.Buy);
                        decimal disValue = 0;
                        // The fixed Value per group applies only when the unit price before the
                        // rate exceeds Value; otherwise the groups add nothing.
                        if((item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value) > 0)
                            disValue = RuleDetail.Rules.Value;

                        item.CouponDiscount +=  getCount * disValue ;
                        // Multiplies the item's whole running CouponDiscount, including amounts
                        // added by earlier coupons.
                        item.CouponDiscount *= IsDiscountForCashApplied();
                        if (item.Coupon == null)
                        {
                            item.Coupon = new List<CouponLists>();
                        }
                        if (!item.Coupon.Any(c => c.Id == coupon.Id))
                        {
                            item.Coupon.Add(coupon);
                        }
                        item.CouponBinded = true;
                        temp -= curCount;
                        loop = itemCount2 - temp;
                    }
                }
            }


            #endregion
            #region
            // Prices each group of Buy units at Value in total; the group's discount is Buy times
            // the unit price minus Value, floored at zero.
            if (RuleDetail.Rules.Type == 3)
            {
                var itemCount2 = itemCount - (itemCount % RuleDetail.Rules.Buy);
                var temp = itemCount2;
                var loop = 0;
                if (itemCount2 == 0) return;
                int value = itemCount2 / RuleDetail.Rules.Buy;
                if (RuleDetail.Limit is not null && RuleDetail.Limit.Status)
                {
                    int limit = Convert.ToInt32(RuleDetail.Limit.Value);
                    if (limit < value)
                    {
                        value = limit;
                        temp = Math.Min(temp, value * RuleDetail.Rules.Buy);
                        itemCount2 = Math.Min(itemCount2, value * RuleDetail.Rules.Buy);
                    }
                }

                if (RuleDetail.Min is not null && RuleDetail.Min.Status)
                {
                    decimal totalAmount = RuleDetail.Min.Value;
                    if (totalAmount > ItemList.Sum(i => i.Total)) return;
                }
                foreach (var item in ItemList)
                {
                    var itemCount3 = item.CouponDiscountableItemLeft;
                    if (temp > 0)
                    {
                        var curCount = Math.Min(itemCount3, temp);
                        var getCount = ((curCount + loop) / RuleDetail.Rules.Buy - loop / RuleDetail.Rules.Buy);

                        decimal discountAmount = Math.Max(item.Price / IsDiscountForCashApplied() * RuleDetail.Rules.Buy - RuleDetail.Rules.Value, 0);
                        // Splits the group discount into per-unit shares rounded to cents, with
                        // the last unit taking the remainder so the shares add up exactly. With
                        // price 10, Buy 3 and Value 20, the discount is 10, the shares are 3.33,
                        // and the last is 10 - 3.33*2 = 3.34.
                        decimal tempDiscount = Math.Round(discountAmount / RuleDetail.Rules.Buy, 2);
                        decimal tempDiscount2 = discountAmount - (tempDiscount * (RuleDetail.Rules.Buy - 1));

                        // Units completing a group get tempDiscount2, and the other curCount -
                        // getCount units get tempDiscount.
                        item.CouponDiscount +=   (decimal) (curCount - getCount) * tempDiscount + getCount * tempDiscount2;
                        item.CouponDiscount *= IsDiscountForCashApplied();

                        if (item.Coupon == null)
                        {
                            item.Coupon = new List<CouponLists>();
                        }
                        if (!item.Coupon.Any(c => c.Id == coupon.Id))
                        {
                            item.Coupon.Add(coupon);
                        }
                        item.CouponBinded = true;
                        temp -= curCount;
                        loop = itemCount2 - temp;
                    }
                }
            }

            #endregion
        }
        /// <summary>
        /// Handles buy-Buy-get-Get rules by counting complete Buy + Get groups, capping them by
        /// Limit and checking Min. A first pass over the price-sorted items discounts value × Get
        /// units, so the cheapest units are the free ones. A second pass consumes the remaining Buy
        /// units without discount. Both passes reduce CouponDiscountableItemLeft, so these units
        /// drop out of later coupons' counts on the same instance.
        /// </summary>
        private void BuyAndGetCoupon(CouponLists coupon)
        {
            if (RuleDetail.Rules == null) return;
            var itemCount = ItemList.Where(item => !item.CouponBinded || (item.CouponBinded && item.CouponDiscountableItemLeft > 0)).Sum(i => i.CouponDiscountableItemLeft);
            if (itemCount == 0) return;
            #region ---满m件减d
            if (RuleDetail.Rules.Type == 1)
            {
                var itemCount2 = itemCount;
                if (itemCount2 == 0) return;
                // A Buy + Get of 0 throws DivideByZeroException; for example, 7 units with Buy 2
                // and Get 1 gives 7 / 3 = 2 groups.
                var value = itemCount2 / (RuleDetail.Rules.Buy + RuleDetail.Rules.Get);
                bool tag = false;
                if (RuleDetail.Limit is not null && RuleDetail.Limit.Status)
                {
                    int limit = Convert.ToInt32(RuleDetail.Limit.Value);
                    if (limit < value)
                    {
                        value = limit;
                        itemCount2 = Math.Min(itemCount2, value * (RuleDetail.Rules.Buy + RuleDetail.Rules.Get));
                    }
                }

                if (RuleDetail.Min is not null && RuleDetail.Min.Status)
                {
                    decimal totalAmount = RuleDetail.Min.Value;
                    if (totalAmount > ItemList.Sum(i => i.Total)) return;
                }

                // itemCount3 holds all units the groups consume and itemCount4 only the free ones;
                // 2 groups of Buy 2 and Get 1 give 6 and 2.
                var itemCount3 = value * (RuleDetail.Rules.Get + RuleDetail.Rules.Buy);
                var itemCount4 = value * RuleDetail.Rules.Get;
                foreach (var item in ItemList)
                {
                    var itemCount5 = item.CouponDiscountableItemLeft;
                    // Once itemCount4 reaches zero, later items get curcount 0 and stay untouched.
                    // tag records that this pass ran at least once.
                    if (itemCount3 > 0)
                    {
                        var curcount = Math.Min(itemCount5, itemCount4);
                        if (curcount > 0)
                        {
                            item.CouponDiscount += curcount * item.Price / IsDiscountForCashApplied() * (RuleDetail.Rules.Value / 100);
                            item.CouponDiscount *= IsDiscountForCashApplied();
                            if (item.Coupon == null)
                            {
                                item.Coupon = new List<CouponLists>();
                            }
                            if (!item.Coupon.Any(c => c.Id == coupon.Id))
                            {
                                item.Coupon.Add(coupon);
                            }
                            item.CouponBinded = true;
                            item.CouponDiscountableItemLeft -= curcount;
                        }
                        itemCount3 -= curcount;
                        itemCount4 -= curcount;
                        tag = true;
                    }
                }
                if (tag)
                {
                    // Takes the Buy units still owed from the cheapest items with units left,
                    // binding them without discount. With Buy 2, Get 1 and items having 1, 1 and 2
                    // left, the first pass frees the first item's unit, and this pass takes one
                    // unit each from the next two.
                    foreach (var item in ItemList)
                    {
                        if (itemCount3 == 0) break;
                        if (item.CouponDiscountableItemLeft > 0)
                        {
                            var curCount = Math.Min(item.CouponDiscountableItemLeft, itemCount3);
                            item.CouponDiscountableItemLeft -= curCount;
                            itemCount3 -= curCount;
                            item.CouponBinded = true;
                        }
                    }
                }
            }
            #endregion

            #region ---满m件减d
            if (RuleDetail.Rules.Type == 2)
            {
                var itemCount2 = itemCount;
                if (itemCount2 == 0) return;
                var value = itemCount2 / (RuleDetail.Rules.Buy + RuleDetail.Rules.Get);
                bool tag = false;
                if (RuleDetail.Limit is not null && RuleDetail.Limit.Status)
                {
                    int limit = Convert.ToInt32(RuleDetail.Limit.Value);
                    if (limit < value)
                    {
                        value = limit;
                        itemCount2 = Math.Min(itemCount2, value * (RuleDetail.Rules.Buy + RuleDetail.Rules.Get));
                    }
                }

                if (RuleDetail.Min is not null && RuleDetail.Min.Status)
                {
                    decimal totalAmount = RuleDetail.Min.Value;
                    if (totalAmount > ItemList.Sum(i => i.Total)) return;
                }

                var itemCount3 = value * (RuleDetail.Rules.Get + RuleDetail.Rules.Buy);
                var itemCount4 = value * RuleDetail.Rules.Get;
                foreach (var item in ItemList)
                {
                    var itemCount5 = item.CouponDiscountableItemLeft;
                    if (itemCount4 > 0)
                    {
                        var curcount = Math.Min(itemCount5, itemCount4);

                        decimal disValue = 0;
                        // Each free unit loses Value, capped at its unit price before the rate;
                        // for example, Value 15 on a price of 10 takes 10.
                        if ((item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value) > 0)
                            disValue = RuleDetail.Rules.Value;
                        else
                            disValue = item.Price / IsDiscountForCashApplied();

                        if (curcount > 0)
                        {
                            item.CouponDiscount += disValue * curcount;
                            item.CouponDiscount *= IsDiscountForCashApplied();
                            if (item.Coupon == null)
                            {
                                item.Coupon = new List<CouponLists>();
                            }
                            if (!item.Coupon.Any(c => c.Id == coupon.Id))
                            {
                                item.Coupon.Add(coupon);
                            }
                            item.CouponBinded = true;
                            item.CouponDiscountableItemLeft -= curcount;
                        }
                        itemCount3 -= curcount;
                        itemCount4 -= curcount;
                        tag = true;
                    }
                }
                if (tag)
                {
                    foreach (var item in ItemList)
                    {
                        if (itemCount3 == 0) break;
                        // Skips bound items, including those just discounted and those bound by
                        // earlier coupons, so the Buy units come only from unbound items.
                        if (item.CouponDiscountableItemLeft > 0 && !item.CouponBinded)
                        {
                            var curCount = Math.Min(item.CouponDiscountableItemLeft, itemCount3);
                            item.CouponDiscountableItemLeft -= curCount;
                            itemCount3 -= curCount;
                            item.CouponBinded = true;
                        }
                    }
                }
            }
            #endregion

            #region ---满m件减d
            if (RuleDetail.Rules.Type == 3)
            {
                var itemCount2 = itemCount;
                var value = itemCount2 / (RuleDetail.Rules.Buy + RuleDetail.Rules.Get);
                bool tag = false;
                if (RuleDetail.Limit is not null && RuleDetail.Limit.Status)
                {
                    int limit = Convert.ToInt32(RuleDetail.Limit.Value);
                    if (limit < value)
                    {
                        value = limit;
                        itemCount2 = Math.Min(itemCount2, value * (RuleDetail.Rules.Buy + RuleDetail.Rules.Get));
                    }
                }
                if (RuleDetail.Min is not null && RuleDetail.Min.Status)
                {
                    decimal totalAmount = RuleDetail.Min.Value;
                    if (totalAmount > ItemList.Sum(i => i.Total)) return;
                }
                var itemCount3 = value * (RuleDetail.Rules.Get + RuleDetail.Rules.Buy);
                var itemCount4 = value * RuleDetail.Rules.Get;
                foreach (var item in ItemList)
                {
                    var itemCount5 = item.CouponDiscountableItemLeft;
                    if (itemCount4 > 0)
                    {
                        var curcount = Math.Min(itemCount5, itemCount4);
                        var disValue = 0m;
                        // Each free unit is sold at Value, so a price of 12 with Value 5 takes 7
                        // off; the discount is 0 when Value is not below the price.
                        if (item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value > 0)
                            disValue = item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value;


                        if (curcount > 0)
                        {
                            item.CouponDiscount += disValue * curcount;
                            item.CouponDiscount *= IsDiscountForCashApplied();
                            if (item.Coupon == null)
                            {
                                item.Coupon = new List<CouponLists>();
                            }
                            if (!item.Coupon.Any(c => c.Id == coupon.Id))
                            {
                                item.Coupon.Add(coupon);
                            }
                            item.CouponBinded = true;
                            item.CouponDiscountableItemLeft -= curcount;
                        }
                        itemCount3 -= curcount;
                        itemCount4 -= curcount;
                        tag = true;
                    }
                }
                if (tag)
                {
                    foreach (var item in ItemList)
                    {
                        if (itemCount3 == 0) break;
                        if (item.CouponDiscountableItemLeft > 0 && !item.CouponBinded)
                        {
                            var curCount = Math.Min(item.CouponDiscountableItemLeft, itemCount3);
                            item.CouponDiscountableItemLeft -= curCount;
                            itemCount3 -= curCount;
                            item.CouponBinded = true;
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns 1 + CdpRate when IsDiscountForCash is 1, IsCdpAccount is 1, CdpRate is positive
        /// and IsItemPriceWithCdp is not 3, and returns 1 otherwise. With CdpRate 0.03, a price of
        /// 103 counts as 100 before discounting.
        /// </summary>
        private decimal IsDiscountForCashApplied()
        {
            decimal cdprate = 0;

            if (ParameterCache.IsDiscountForCash == 1)
            {
                if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp != 3) //IsCdp,CdpRate
                {
                    cdprate = 1 + ParameterCache.CdpRate;
                }
                else
                {
                    cdprate = 1;
                }
            }
            else
            {
                cdprate = 1;
            }

            return cdprate;
        }
    }
}
