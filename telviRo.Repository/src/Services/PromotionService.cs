/*
 * Applies one promotion at a time to the order items given to the constructor, writing each item's
 * PromotionDiscount, Promotion list and binding flags. AddPromotionForItem calls SetPromotion,
 * which checks the date window, weekday switch and rule JSON, stores the parsed RuleDetail in a
 * field and dispatches on promotion type. Both rule methods walk ItemList from cheapest to
 * dearest, cap the group count by the optional limit, skip the rule when the optional minimum is
 * not reached, and spread discounts over items. Prices are divided by IsDiscountForCashApplied's
 * factor before rule values apply.
 */
using telviRo.Entity;
using telviRo.Model;
using Newtonsoft.Json;
using telviRo.Repository.GlobalCache;

namespace telviRo.Repository.Services;

public class PromotionService
{
    public List<OrderItemModel> ItemList { get; set; }
    public bool IsCdpOrder { get; set; }

    /// <summary>
    /// Rule parsed by SetPromotion; the rule methods read it, so they depend on SetPromotion
    /// running first, and each SetPromotion call replaces it.
    /// </summary>
    private RuleDetail RuleDetail { get; set; }
    public Dictionary<string, string> PromotionItem { get; set; }

    public PromotionService(List<OrderItemModel> itemList, Dictionary<string, string> promotionItem)
    {
        // Keeps items not yet bound, or bound with units still left, ordered by ascending Price so
        // the cheapest units take discounts first. ToList builds a new list, but the item objects
        // are shared, so changes made here show on the caller's items.
        ItemList = itemList.Where(it => it.PromotionBinded == false || (it.PromotionBinded == true && it.PromotionDiscountableItemLeft > 0)).OrderBy(item => item.Price).ToList();
        PromotionItem = promotionItem;

    }

    /// <summary>
    /// 添加满减促销
    /// </summary>
    /// <param name="Promotion">促销信息</param>
    /// <returns></returns>
    public List<OrderItemModel> AddPromotionForItem(PromotionLists Promotion)
    {
        // A null promotion returns the list unchanged.
        if (Promotion == null)
        {
            return ItemList;
        }
        else
        {
            SetPromotion(Promotion);
            return ItemList;
        }
    }
    public void SetPromotion(PromotionLists promotion)
    {
        // Promotions not yet started or already expired by the local clock leave the items
        // untouched.
        if (promotion.StartDate > DateTime.Now)
        {
            return;
        }

        if (promotion.ExpiredDate < DateTime.Now)
        {
            return;
        }

        if (promotion.RuleDetail == null) return;

        if (promotion.Period != null)
        {
            // Maps DayOfWeek, where Sunday is 0, to a Monday-first index: Monday gives (1 + 6) % 7
            // = 0, Sunday (0 + 6) % 7 = 6.
            int today = ((int)DateTime.Today.DayOfWeek + 6) % 7;
            var period = JsonConvert.DeserializeObject<Dictionary<int, bool>>(promotion.Period);
            // Period is a JSON map from that index to a flag; a day missing from the map counts as
            // enabled, and only an explicit false stops the promotion.
            if (promotion.Period != null && period.ContainsKey(today))
            {
                bool enabled = period[today];
                if (!enabled) return;
            }
        }

        var detail = JsonConvert.DeserializeObject<RuleDetail>(promotion.RuleDetail);
        RuleDetail = detail;
        // Type "1" runs the regular rules and "2" the buy-and-get rules; any other type parses
        // RuleDetail but changes no item.
        if (promotion.Type == "1") RegularPromotion(promotion);
        if (promotion.Type == "2") BuyAndGetPromotion(promotion);
    }

    /// <summary>
    /// Works in groups of Rules.Buy units: Rules.Type 1 takes Rules.Value / 100 of each counted
    /// unit's price, 2 takes Rules.Value off per completed group, and 3 cuts each group down to
    /// Rules.Value in total.
    /// </summary>
    private void RegularPromotion(PromotionLists promotion)
    {
        // Counts the units still open to promotions; an order with none ends here.
        var totalQuantity = ItemList.Where(item => item.PromotionBinded == false || (item.PromotionBinded == true && item.PromotionDiscountableItemLeft > 0)).Sum(i => i.PromotionDiscountableItemLeft);
        if (totalQuantity == 0) return;

        if (RuleDetail.Rules == null) return;

        if (RuleDetail.Rules.Type == 1)
        {
            // Only whole groups count: 7 units with Buy 3 give 7 - 7 % 3 = 6 units, that is 2
            // groups.
            int usingQuantity = totalQuantity - totalQuantity % RuleDetail.Rules.Buy;
            var usingQuantityLeft = usingQuantity;
            var countedDone = 0;
            if (usingQuantity == 0) return;

            int count = usingQuantity / RuleDetail.Rules.Buy;
            // An enabled limit caps the group count and shrinks the unit totals to match: limit 1
            // with Buy 3 cuts 6 units to 3.
            if (RuleDetail.Limit != null && RuleDetail.Limit.Status)
            {
                var limit = Convert.ToInt32(RuleDetail.Limit.Value);
                if (limit < count)
                {
                    count = limit;
                    usingQuantityLeft = Math.Min(usingQuantityLeft, count * RuleDetail.Rules.Buy);
                    usingQuantity = Math.Min(usingQuantity, count * RuleDetail.Rules.Buy);
                }
            }
            // An enabled minimum is compared with the sum of Total over all listed items, and the
            // whole rule is skipped when that sum is lower.
            if (RuleDetail.Min != null)
            {
                if (RuleDetail.Min.Status)
                {
                    var total2 = RuleDetail.Min.Value;
                    if (total2 > ItemList.Sum(i => i.Total)) return;
                }
            }
            foreach (OrderItemModel item in ItemList)
            {
                int itemQuantity = item.PromotionDiscountableItemLeft;

                if (usingQuantityLeft > 0)
                {
                    int nowBuy = usingQuantityLeft;
                    // thisTime is how many of this item's units fall inside completed groups,
                    // given countedDone units already used. With Buy 3, three units in use, item A
                    // with 2 units then B with 3: A gets ((3 + 0) / 3 - 0) * 3 - 0 = 3, so min(2,
                    // 3) = 2; countedDone becomes 2, and B gets ((1 + 2) / 3 - 2 / 3) * 3 - 2 % 3
                    // = 1.
                    int thisTime = Math.Min(itemQuantity, (((nowBuy + countedDone) / RuleDetail.Rules.Buy) - (countedDone / RuleDetail.Rules.Buy)) * RuleDetail.Rules.Buy - countedDone % RuleDetail.Rules.Buy);

                    // The earlier discount is divided by the factor and multiplied back on the
                    // next line, so it keeps its value, while the new part adds thisTime × Price ×
                    // Rules.Value / 100.
                    item.PromotionDiscount = item.PromotionDiscount / IsDiscountForCashApplied() + (thisTime * item.Price / IsDiscountForCashApplied()) * (RuleDetail.Rules.Value / 100);
                    item.PromotionDiscount *= IsDiscountForCashApplied();
                    if (item.Promotion == null)
                    {
                        item.Promotion = new List<PromotionLists>();
                    }

                    if (!item.Promotion.Any(p => p.Id == promotion.Id))
                    {
                        item.Promotion.Add(promotion);
                    }

                    item.PromotionBinded = true;
                    // usingQuantityLeft drops by the item's full unit count, not only thisTime,
                    // and countedDone feeds the next item's thisTime.
                    usingQuantityLeft -= itemQuantity;
                    countedDone = usingQuantity - usingQuantityLeft;
                }
            }

        }

        // Type 2 takes Rules.Value off once per completed group of Rules.Buy units.
        if (RuleDetail.Rules.Type == 2)
        {
            int usingQuantity = totalQuantity - totalQuantity % RuleDetail.Rules.Buy;
            var usingQuantityLeft = usingQuantity;
            var discountableDone = 0;
            if (usingQuantity == 0) return;

            int get = usingQuantity / RuleDetail.Rules.Buy;
            if (RuleDetail.Limit != null && RuleDetail.Limit.Status)
            {
                var limit = Convert.ToInt32(RuleDetail.Limit.Value);
                if (limit < get)
                {
                    get = limit;
                    usingQuantityLeft = Math.Min(usingQuantityLeft, get * RuleDetail.Rules.Buy);
                    usingQuantity = Math.Min(usingQuantity, get * RuleDetail.Rules.Buy);
                }
            }
            if (RuleDetail.Min != null)
            {
                if (RuleDetail.Min.Status)
                {
                    var total2 = RuleDetail.Min.Value;
                    if (total2 > ItemList.Sum(i => i.Total)) return;
                }
            }
            foreach (OrderItemModel item in ItemList)
            {
                int itemQuantity = item.PromotionDiscountableItemLeft;

                if (usingQuantityLeft > 0)
                {
                    // Each completed group is charged to the item holding its last unit. With Buy
                    // 2 and items of 3 and 1 units, the first gets (3 + 0) / 2 - 0 = 1 group and
                    // the second (1 + 3) / 2 - 3 / 2 = 1.
                    int thisTime = Math.Min(itemQuantity, usingQuantityLeft);
                    //第x个能打几折 当前商品计算打几折时的数量
                    int discountableItemQty = (thisTime + discountableDone) / RuleDetail.Rules.Buy - discountableDone / RuleDetail.Rules.Buy;
                    decimal value = 0;

                    // The amount applies only when the unit price divided by the factor exceeds
                    // Rules.Value; otherwise this item's groups add nothing.
                    if (item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value > 0)
                    {
                        value = RuleDetail.Rules.Value;
                    }

                    // The multiplication on the next line applies to the whole accumulated
                    // discount, including amounts already on the item.
                    item.PromotionDiscount += discountableItemQty * value;
                    item.PromotionDiscount *= IsDiscountForCashApplied();


                    if (item.Promotion == null)
                    {
                        item.Promotion = new List<PromotionLists>();
                    }

                    if (!item.Promotion.Any(p => p.Id == promotion.Id))
                    {
                        item.Promotion.Add(promotion);
                    }

                    item.PromotionBinded = true;
                    usingQuantityLeft -= thisTime;
                    // discountableDone counts units used so far, which shifts the group boundaries
                    // for the next item.
                    discountableDone = usingQuantity - usingQuantityLeft;
                }

            }

        }

        // Type 3 lowers each group of Rules.Buy units of one item to Rules.Value in total,
        // splitting the cut over its units.
        if (RuleDetail.Rules.Type == 3)
        {
            int usingQuantity = totalQuantity - totalQuantity % RuleDetail.Rules.Buy;
            var usingQuantityLeft = usingQuantity;
            var discountableDone = 0;
            if (usingQuantity == 0) return;
            int group = usingQuantity / RuleDetail.Rules.Buy;
            if (RuleDetail.Limit != null && RuleDetail.Limit.Status)
            {
                var limit = Convert.ToInt32(RuleDetail.Limit.Value);
                if (limit < group)
                {
                    group = limit;
                    usingQuantityLeft = Math.Min(usingQuantityLeft, group * RuleDetail.Rules.Buy);
                    usingQuantity = Math.Min(usingQuantity, group * RuleDetail.Rules.Buy);
                }
            }
            if (RuleDetail.Min != null)
            {
                if (RuleDetail.Min.Status)
                {
                    var total2 = RuleDetail.Min.Value;
                    if (total2 > ItemList.Sum(i => i.Total)) return;
                }
            }
            foreach (OrderItemModel item in ItemList)
            {
                int itemQuantity = item.PromotionDiscountableItemLeft;

                if (usingQuantityLeft > 0)
                {
                    int thisTime = Math.Min(itemQuantity, usingQuantityLeft);
                    //第x个能打几折 当前商品计算打几折时的数量
                    int discountableItemQty = (thisTime + discountableDone) / RuleDetail.Rules.Buy - discountableDone / RuleDetail.Rules.Buy;

                    //折扣时要减去的金额 
                    decimal discounted = Math.Max(item.Price / IsDiscountForCashApplied() * RuleDetail.Rules.Buy - RuleDetail.Rules.Value, 0);
                    //每件平均分摊部分
                    decimal discounted2 = Math.Round((decimal)(discounted / (decimal)RuleDetail.Rules.Buy), 2);
                    //剩余部分
                    decimal discounted3 = discounted - discounted2 * (RuleDetail.Rules.Buy - 1);

                    // Units that close a group get discounted3 and the others discounted2. With
                    // factor 1, price 10, Buy 3, Value 25 and 3 units: discounted = 30 - 25 = 5,
                    // discounted2 = round(5 / 3, 2) = 1.67, discounted3 = 5 - 1.67 × 2 = 1.66, so
                    // the item gains 1.67 × 2 + 1.66 = 5.00.
                    item.PromotionDiscount += discounted2 * (thisTime - discountableItemQty) + (discountableItemQty * discounted3);
                    item.PromotionDiscount *= IsDiscountForCashApplied();


                    if (item.Promotion == null)
                    {
                        item.Promotion = new List<PromotionLists>();
                    }

                    if (!item.Promotion.Any(p => p.Id == promotion.Id))
                    {
                        item.Promotion.Add(promotion);
                    }

                    item.PromotionBinded = true;
                    usingQuantityLeft -= thisTime;
                    discountableDone = usingQuantity - usingQuantityLeft;
                }

            }

        }

    }


    /// <summary>
    /// Groups have Rules.Buy + Rules.Get units; Rules.Get units per group are discounted, cheapest
    /// items first, and Rules.Buy more units are then bound without a discount. Rules.Type 1 takes
    /// Rules.Value / 100 of the price, 2 up to Rules.Value off per unit, 3 lowers each unit to
    /// Rules.Value.
    /// </summary>
    private void BuyAndGetPromotion(PromotionLists promotion)
    {


        if (RuleDetail.Rules == null) return;

        var totalQuantity = ItemList.Where(item => item.PromotionBinded == false || (item.PromotionBinded == true && item.PromotionDiscountableItemLeft > 0)).Sum(i => i.PromotionDiscountableItemLeft);
        if (totalQuantity == 0) return;

        if (RuleDetail.Rules.Type == 1)
        {
            int usingQuantity = totalQuantity;
            if (usingQuantity == 0) return;

            // Partial groups are dropped: 5 units with Buy 2 and Get 1 give 5 / 3 = 1 group.
            int group = usingQuantity / (RuleDetail.Rules.Buy + RuleDetail.Rules.Get);
            if (RuleDetail.Limit != null && RuleDetail.Limit.Status)
            {
                var limit = Convert.ToInt32(RuleDetail.Limit.Value);
                if (limit < group)
                {
                    group = limit;
                    usingQuantity = Math.Min(usingQuantity, group * (RuleDetail.Rules.Buy + RuleDetail.Rules.Get));
                }
            }
            if (RuleDetail.Min != null)
            {
                if (RuleDetail.Min.Status)
                {
                    var total2 = RuleDetail.Min.Value;
                    if (total2 > ItemList.Sum(i => i.Total)) return;
                }
            }
            // usingQuantityLeft counts every unit of the used groups, buyLeft only the discounted
            // ones.
            int usingQuantityLeft = group * (RuleDetail.Rules.Get + RuleDetail.Rules.Buy);
            int buyLeft = group * RuleDetail.Rules.Get;
            bool isIn = false;
            foreach (OrderItemModel item in ItemList)
            {
                int itemQuantity = item.PromotionDiscountableItemLeft;

                if (usingQuantityLeft > 0)
                {
                    // With Buy 2, Get 1, item A of 1 unit at 5 then B of 4 units at 10: one group
                    // gives usingQuantityLeft 3 and buyLeft 1; A's unit is discounted, leaving 2
                    // and 0, and B takes min(4, 0) = 0, staying unbound.
                    int thisTime = Math.Min(itemQuantity, buyLeft);

                    if (thisTime > 0)
                    {
                        item.PromotionDiscount += thisTime * item.Price / IsDiscountForCashApplied() * (RuleDetail.Rules.Value / 100);
                        item.PromotionDiscount *= IsDiscountForCashApplied();
                        if (item.Promotion == null)
                        {
                            item.Promotion = new List<PromotionLists>();
                        }

                        if (!item.Promotion.Any(p => p.Id == promotion.Id))
                        {
                            item.Promotion.Add(promotion);
                        }

                        item.PromotionBinded = true;
                        item.PromotionBuyAndGetBinded = true;
                        // Discounted units leave the item's remaining count.
                        item.PromotionDiscountableItemLeft -= thisTime;
                    }
                    usingQuantityLeft -= thisTime;
                    buyLeft -= thisTime;
                    isIn = true;
                }

            }
            // The second pass binds the group's other units, without discount, to items not yet
            // bound; in the example B gives min(4, 2) = 2 units and keeps 2.
            if (isIn)
            {
                foreach (OrderItemModel item in ItemList)
                {
                    if (usingQuantityLeft == 0)
                    {
                        break;
                    }
                    // Items bound earlier, including those just discounted, are skipped even when
                    // units remain.
                    if (item.PromotionDiscountableItemLeft > 0 && !item.PromotionBinded)
                    {
                        int thisTime = Math.Min(item.PromotionDiscountableItemLeft, usingQuantityLeft);
                        item.PromotionDiscountableItemLeft -= thisTime;
                        usingQuantityLeft -= thisTime;
                        item.PromotionBuyAndGetBinded = true;
                        item.PromotionBinded = true;
                    }
                }
            }
        }

        // Type 2 takes Rules.Value off each discounted unit, or the whole price divided by the
        // factor when that is not higher.
        if (RuleDetail.Rules.Type == 2)
        {
            int usingQuantity = totalQuantity;
            if (usingQuantity == 0) return;
            int group = usingQuantity / (RuleDetail.Rules.Buy + RuleDetail.Rules.Get);
            if (RuleDetail.Limit != null && RuleDetail.Limit.Status)
            {
                var limit = Convert.ToInt32(RuleDetail.Limit.Value);
                if (limit < group)
                {
                    group = limit;
                    usingQuantity = Math.Min(usingQuantity, group * (RuleDetail.Rules.Buy + RuleDetail.Rules.Get));
                }
            }

            if (RuleDetail.Min != null)
            {
                if (RuleDetail.Min.Status)
                {
                    var total2 = RuleDetail.Min.Value;
                    if (total2 > ItemList.Sum(i => i.Total)) return;
                }
            }
            int usingQuantityLeft = group * (RuleDetail.Rules.Get + RuleDetail.Rules.Buy);
            int buyLeft = group * RuleDetail.Rules.Get;
            bool isIn = false;
            foreach (OrderItemModel item in ItemList)
            {
                int itemQuantity = item.PromotionDiscountableItemLeft;

                if (buyLeft > 0)
                {
                    int thisFreeTime = Math.Min(itemQuantity, buyLeft);
                    decimal value = 0;

                    if (item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value > 0)
                    {
                        value = RuleDetail.Rules.Value;
                    }
                    else
                    {
                        value = item.Price / IsDiscountForCashApplied();
                    }

                    if (thisFreeTime > 0)
                    {
                        item.PromotionDiscount += value * thisFreeTime;
                        item.PromotionDiscount *= IsDiscountForCashApplied();
                        if (item.Promotion == null)
                        {
                            item.Promotion = new List<PromotionLists>();
                        }

                        if (!item.Promotion.Any(p => p.Id == promotion.Id))
                        {
                            item.Promotion.Add(promotion);
                        }

                        item.PromotionBinded = true;
                        item.PromotionBuyAndGetBinded = true;
                        item.PromotionDiscountableItemLeft -= thisFreeTime;
                    }



                    usingQuantityLeft -= thisFreeTime;
                    buyLeft -= thisFreeTime;
                    isIn = true;
                }

            }
            if (isIn)
            {
                foreach (OrderItemModel item in ItemList)
                {
                    if (usingQuantityLeft == 0)
                    {
                        break;
                    }
                    if (item.PromotionDiscountableItemLeft > 0 && !item.PromotionBinded)
                    {
                        int thisTime = Math.Min(item.PromotionDiscountableItemLeft, usingQuantityLeft);
                        item.PromotionDiscountableItemLeft -= thisTime;
                        usingQuantityLeft -= thisTime;
                        item.PromotionBuyAndGetBinded = true;
                        item.PromotionBinded = true;
                    }
                }
            }
        }

        // Type 3 lowers each discounted unit to Rules.Value: a unit at 10 with Value 4 and factor
        // 1 gets 6 off, and a unit at or below Value gets nothing.
        if (RuleDetail.Rules.Type == 3)
        {
            int usingQuantity = totalQuantity;
            int group = usingQuantity / (RuleDetail.Rules.Buy + RuleDetail.Rules.Get);
            if (RuleDetail.Limit != null && RuleDetail.Limit.Status)
            {
                var limit = Convert.ToInt32(RuleDetail.Limit.Value);
                if (limit < group)
                {
                    group = limit;
                    usingQuantity = Math.Min(usingQuantity, group * (RuleDetail.Rules.Buy + RuleDetail.Rules.Get));
                }
            }
            if (RuleDetail.Min != null)
            {
                if (RuleDetail.Min.Status)
                {
                    var total2 = RuleDetail.Min.Value;
                    if (total2 > ItemList.Sum(i => i.Total)) return;
                }
            }
            int usingQuantityLeft = group * (RuleDetail.Rules.Get + RuleDetail.Rules.Buy);
            int buyLeft = group * RuleDetail.Rules.Get;
            bool isIn = false;
            foreach (OrderItemModel item in ItemList)
            {
                int itemQuantity = item.PromotionDiscountableItemLeft;

                if (buyLeft > 0)
                {
                    int thisFreeTime = Math.Min(itemQuantity, buyLeft);

                    decimal value = 0;
                    if (item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value > 0)
                    {
                        value = item.Price / IsDiscountForCashApplied() - RuleDetail.Rules.Value;
                    }

                    if (thisFreeTime > 0)
                    {
                        item.PromotionDiscount += value * thisFreeTime;
                        item.PromotionDiscount *= IsDiscountForCashApplied();
                        if (item.Promotion == null)
                        {
                            item.Promotion = new List<PromotionLists>();
                        }

                        if (!item.Promotion.Any(p => p.Id == promotion.Id))
                        {
                            item.Promotion.Add(promotion);
                        }

                        item.PromotionBinded = true;
                        item.PromotionBuyAndGetBinded = true;
                        item.PromotionDiscountableItemLeft -= thisFreeTime;
                    }



                    usingQuantityLeft -= thisFreeTime;
                    buyLeft -= thisFreeTime;
                    isIn = true;
                }

            }
            if (isIn)
            {
                foreach (OrderItemModel item in ItemList)
                {
                    if (usingQuantityLeft == 0)
                    {
                        break;
                    }
                    if (item.PromotionDiscountableItemLeft > 0 && !item.PromotionBinded)
                    {
                        int thisTime = Math.Min(item.PromotionDiscountableItemLeft, usingQuantityLeft);
                        item.PromotionDiscountableItemLeft -= thisTime;
                        usingQuantityLeft -= thisTime;
                        item.PromotionBuyAndGetBinded = true;
                        item.PromotionBinded = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the factor prices are divided by in the rule math: 1 + CdpRate when
    /// IsDiscountForCash and IsCdpAccount are both 1, CdpRate is positive and IsItemPriceWithCdp is
    /// not 3, else 1; a CdpRate of 0.05 gives 1.05.
    /// </summary>
    private decimal IsDiscountForCashApplied()
    {
        decimal res = 1;
        if (ParameterCache.IsDiscountForCash == 1)
        {
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 && ParameterCache.IsItemPriceWithCdp != 3)
            {
                res = 1 + ParameterCache.CdpRate;
            }
        }
        else
        {
            res = 1;
        }
        return res;
    }
}
