/*
 * Recomputes every money total of an order in place on the OrderModel passed in, and returns that
 * same object. Returned (exchange) items are walked first. Their taxes and pre-tax totals are
 * built up for later subtraction, and their tax entries enter the per-name tax group as negative
 * amounts. Sale items are then walked the same way, adding bottle deposits and EBT amounts.
 * Exchange amounts are then subtracted, lotteries added and DiscountOrder applied. Tax names, CDP
 * settings, languages and SKUs come from GlobalCache or from database reads made during the pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telviRo.Common.Enum;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.GlobalCache;
using static telviRo.Common.DB.MySqlORM;

namespace telviRo.Repository.Services
{
    public partial class OrderService
    {
        /// <summary>
        /// Works on orderModel.Order directly, so the caller's item lists and order fields change.
        /// Exchange sums must exist before they are subtracted from sale sums, and order.Total must
        /// hold the pre-discount total before DiscountOrder runs.
        /// </summary>
        private OrderModel CalculateOrderProcess(OrderModel orderModel)
        {
            var order = new OrderListModel();

            // TotalOrder sums each sale line's net total plus its bottle deposit.
            // TotalItemsDiscount and the coupon, promotion and loyalty sums below take both
            // returned and sale items, so the reported discounts include returns.
            decimal TotalOrder = 0, TotalItemsDiscount = 0,
                TotalTax = 0, orderDiscount = 0;
            //计算ebt折扣
            decimal ebtTotal = 0, ebtTax = 0, ebtDiscountAmount = 0, ebtPaid = 0;

            decimal couponDiscount = 0;
            decimal promotionDiscount = 0;
            decimal loyaltyDiscount = 0;
            int itemQuantity = 0;

            decimal exchangeTotal = 0, exchangeTax = 0, exchangeEbtTotal = 0, exchangeEbtTax = 0, exchangeSubtotal = 0, exchangeEbtAmount = 0;

            // Holds the net tax per tax name: returned items add negative amounts and sale items
            // add positive ones. Entries are keyed by name, so two tax ids sharing a name share
            // one entry.
            var taxGroup = new Dictionary<string, decimal>();
            order = orderModel.Order;
            #region 退货
            if (order.ExchangeItems != null)
            {
                foreach (var orderItem in order.ExchangeItems)
                {
                    decimal itemDiscountTotalAmount = 0;
                    if (orderItem.DiscountDetail != null)
                    {
                        itemDiscountTotalAmount = orderItem.DiscountDetail.Total;
                        TotalItemsDiscount += orderItem.DiscountDetail.Total;
                    }

                    // Only positive coupon, promotion and loyalty amounts are summed into the
                    // order-wide figures, but the net line total below subtracts them whatever
                    // their sign.
                    if (orderItem.CouponDiscount > 0)
                    {
                        couponDiscount += orderItem.CouponDiscount;
                    }

                    if (orderItem.PromotionDiscount > 0)
                    {
                        promotionDiscount += orderItem.PromotionDiscount;
                    }
                    if (orderItem.LoyaltyPromotionDiscount > 0)
                    {
                        loyaltyDiscount += orderItem.LoyaltyPromotionDiscount;
                    }
                    // Net line total after every discount. Example: Total 10.00, item discount
                    // 1.00, coupon 0.50 and loyalty 0.50 give 8.00.
                    var OrderItemTotalCalc = orderItem.Total
                                             - itemDiscountTotalAmount
                                             - orderItem.CouponDiscount
                                             - orderItem.PromotionDiscount
                                             - orderItem.LoyaltyPromotionDiscount;
                    decimal BottleDepositAmount = 0;
                    decimal ItemTaxTotal = 0;
                    decimal ItemTotalCalc = OrderItemTotalCalc;
                    // Per-unit net price, used to test whether the overflow amount uses up the
                    // whole unit. A Quantity of 0 makes this decimal division throw
                    // DivideByZeroException.
                    decimal originalFinalItemTotal = OrderItemTotalCalc / orderItem.Quantity;
                    List<OrderItemTax> itemTaxes = new List<OrderItemTax> { };
                    // All four flags must be 0 for tax to apply. Any tax-free or loyalty-tax-free
                    // flag on the item or the order leaves ItemTaxTotal at 0 and adds no tax
                    // entries.
                    if (orderItem.IsTaxFree == 0 && orderItem.IsLoyaltyTaxFree == 0 && order.IsLoyaltyTaxFree == 0 && order.IsTaxFree == 0)
                    {
                        // Returned items with their own tax list get one tax entry per listed
                        // rate; a null list skips this branch.
                        if (orderItem.Taxes != null && ((!string.IsNullOrEmpty(orderItem.ItemId) && orderItem.ItemId != "0") || (orderItem.Taxes != null && orderItem.Taxes.Any())))
                        {
                            foreach (var settingTax in orderItem.Taxes)
                            {
                                var taxValue = settingTax.Value;
                                var overflowValue = orderItem.OverflowAmount;
                                // OverflowAmount is removed per unit from the taxable base, while
                                // the net line total stays as it is. Example: net 8.00 for
                                // quantity 2 with overflow 1.50 gives a base of 8.00 - 3.00 =
                                // 5.00. An overflow of 4.00 or more per unit makes the base 0.
                                if (overflowValue > 0)
                                {
                                    if (originalFinalItemTotal - overflowValue > 0)
                                    {
                                        ItemTotalCalc = OrderItemTotalCalc - overflowValue * orderItem.Quantity;
                                    }
                                    else
                                    {
                                        ItemTotalCalc = 0;
                                    }
                                }

                                // Value is a percentage, so tax is rate × base × 0.01: a rate of 8
                                // on a base of 5.00 gives 0.40. Amounts stay unrounded until the
                                // order totals are rounded.
                                var itemTax = new OrderItemTax
                                {
                                    OrderId = orderItem.OrderId,
                                    OrderItemId = orderItem.Id,
                                    ItemId = orderItem.ItemId,
                                    TaxId = settingTax.TaxId,
                                    Tax = (taxValue * ItemTotalCalc * (decimal)0.01),
                                    Value = taxValue
                                };
                                ItemTaxTotal += itemTax.Tax;
                                // Tax names come from the cached tax list. When that list is null
                                // or lacks this id, the entry is grouped under "Default".
                                var dbTax = GlobalCache.Tax.Taxes?.FirstOrDefault(t => t.Id == settingTax.TaxId);
                                var dbTaxName = dbTax != null ? dbTax.Name : "Default";
                                if (taxGroup.TryGetValue(dbTaxName, out var val))
                                {
                                    taxGroup[dbTaxName] = val + (itemTax.Tax * (-1));
                                }
                                else
                                {
                                    taxGroup.Add(dbTaxName, (itemTax.Tax * (-1)));
                                }

                                itemTaxes.Add(itemTax);
                            }
                        }
                        //rebate
                        if ((string.IsNullOrEmpty(orderItem.ItemId) || orderItem.ItemId == "0") && orderItem.Taxes == null)
                        {
                            // Lines with no ItemId (empty or "0") and a null tax list are taxed
                            // once at the cached default tax. With no default tax configured they
                            // stay untaxed.
                            var dbTax = GlobalCache.Tax.DefaultTax;
                            if (dbTax != null)
                            {
                                var taxValue = dbTax.Value;
                                var overflowValue = orderItem.OverflowAmount;
                                if (overflowValue > 0)
                                {
                                    if (originalFinalItemTotal - overflowValue > 0)
                                    {
                                        ItemTotalCalc = OrderItemTotalCalc - overflowValue * orderItem.Quantity;
                                    }
                                    else
                                    {
                                        ItemTotalCalc = 0;
                                    }
                                }
                                var itemTax = new OrderItemTax
                                {
                                    OrderId = orderItem.OrderId,
                                    OrderItemId = orderItem.Id,
                                    ItemId = orderItem.ItemId,
                                    TaxId = dbTax.Id,
                                    Tax = (taxValue * ItemTotalCalc * (decimal)0.01),
                                    Value = taxValue
                                };
                                ItemTaxTotal += itemTax.Tax;
                                var dbTaxName = GlobalCache.Tax.Taxes?.FirstOrDefault(t => t.Id == dbTax.Id);
                                var taxName = dbTaxName != null ? dbTaxName.Name : "Default";
                                if (taxGroup.TryGetValue(taxName, out var val))
                                {
                                    taxGroup[taxName] = val + (itemTax.Tax * (-1));
                                }
                                else
                                {
                                    taxGroup.Add(taxName, (itemTax.Tax * (-1)));
                                }

                                itemTaxes.Add(itemTax);
                            }
                        }
                        if (orderItem.IsEbt == 1)
                            exchangeEbtTax += ItemTaxTotal;
                        exchangeTax += ItemTaxTotal;
                    }
                    //bottle
                    if (orderItem.BottleDeposit > 0)
                    {
                        // Deposit is charged per bottle, so a unit multiplies the quantity by its
                        // pack size. Example: deposit 0.05, quantity 2, unit quantity 6 gives
                        // 0.60. For returns the amount is only stored on the item.
                        var quantity = orderItem.Quantity;
                        if (orderItem.Unit != null)
                            quantity = orderItem.Quantity * orderItem.Unit.Quantity;
                        BottleDepositAmount = orderItem.BottleDeposit * quantity;
                        orderItem.BottleDepositAmount = BottleDepositAmount;
                    }
                    // Languages are queried from the menu_item rows only when the item arrives
                    // without them, one query per such item.
                    if (orderItem.Languages == null || !orderItem.Languages.Any())
                        orderItem.Languages = DB.Select<MenuLanguage>().Where(lng => lng.ItemId == orderItem.ItemId)
                                            .Where(l => l.Key == "menu_item").ToList();
                    orderItem.Tax = ItemTaxTotal;
                    // The item's tax list is replaced only when entries were computed here;
                    // otherwise it keeps the list it came with.
                    if (itemTaxes.Any())
                        orderItem.Taxes = itemTaxes;
                    if (orderItem.SkuId != null)
                    {
                        var sku = DB.Select<MenuItemSku>().Where(s => s.Id == orderItem.SkuId).ToOne();
                        orderItem.ItemSku = sku;
                    }
                    // The EBT return amount is the unit Price less ItemRawCdp, not the discounted
                    // line total, and it is not scaled by quantity.
                    if (orderItem.IsEbt == 1)
                        exchangeEbtAmount += orderItem.Price - orderItem.ItemRawCdp;
                    exchangeSubtotal += OrderItemTotalCalc;
                }
            }


            exchangeEbtTotal = exchangeEbtAmount;

            exchangeTotal = exchangeSubtotal + exchangeTax;

            #endregion


            #region canculte

            decimal TotalPaid = 0;
            // Items must be non-null; a null list throws NullReferenceException here.
            foreach (var orderItem in order.Items)
            {
                // Only sale item quantities are counted here. Lottery quantities are added later,
                // and returned items are never counted.
                itemQuantity += orderItem.Quantity;
                decimal itemDiscountTotalAmount = 0;
                if (orderItem.DiscountDetail != null)
                {
                    itemDiscountTotalAmount = orderItem.DiscountDetail.Total;
                    TotalItemsDiscount += orderItem.DiscountDetail.Total;
                }


                if (orderItem.CouponDiscount > 0)
                {
                    couponDiscount += orderItem.CouponDiscount;
                }

                if (orderItem.PromotionDiscount > 0)
                {
                    promotionDiscount += orderItem.PromotionDiscount;
                }
                if (orderItem.LoyaltyPromotionDiscount > 0)
                {
                    loyaltyDiscount += orderItem.LoyaltyPromotionDiscount;
                }

                var OrderItemTotalCalc = orderItem.Total
                                         - itemDiscountTotalAmount
                                         - orderItem.CouponDiscount
                                         - orderItem.PromotionDiscount
                                         - orderItem.LoyaltyPromotionDiscount;
                decimal BottleDepositAmount = 0;
                decimal ItemTaxTotal = 0;
                decimal ItemTotalCalc = OrderItemTotalCalc;
                decimal originalFinalItemTotal = 0;
                // For a zero or negative net total the per-unit price stays 0. This avoids
                // dividing by Quantity, and any positive overflow then sets the taxable base to 0.
                if (OrderItemTotalCalc > 0)
                    originalFinalItemTotal = OrderItemTotalCalc / orderItem.Quantity;
                List<OrderItemTax> itemTaxes = new List<OrderItemTax> { };
                if (orderItem.IsTaxFree == 0 && orderItem.IsLoyaltyTaxFree == 0 && order.IsLoyaltyTaxFree == 0 && order.IsTaxFree == 0)
                {
                    if ((!string.IsNullOrEmpty(orderItem.ItemId) && orderItem.ItemId != "0") || (orderItem.Taxes != null && orderItem.Taxes.Any()))
                    {
                        // A real item with no tax list gets an empty one, so the loop runs zero
                        // times and the item stays untaxed.
                        if (orderItem.Taxes == null)
                            orderItem.Taxes = new List<OrderItemTax>();
                        foreach (var settingTax in orderItem.Taxes)
                        {
                            var taxValue = settingTax.Value;
                            var overflowValue = orderItem.OverflowAmount;
                            if (overflowValue > 0)
                            {
                                if (originalFinalItemTotal - overflowValue > 0)
                                {
                                    ItemTotalCalc = OrderItemTotalCalc - overflowValue * orderItem.Quantity;
                                }
                                else
                                {
                                    ItemTotalCalc = 0;
                                }
                            }

                            var itemTax = new OrderItemTax
                            {
                                OrderId = orderItem.OrderId,
                                OrderItemId = orderItem.Id,
                                ItemId = orderItem.ItemId,
                                TaxId = settingTax.TaxId,
                                Tax = (taxValue * ItemTotalCalc * (decimal)0.01),
                                Value = taxValue
                            };
                            ItemTaxTotal += itemTax.Tax;
                            var dbTax = GlobalCache.Tax.Taxes?.FirstOrDefault(t => t.Id == settingTax.TaxId);
                            var dbTaxName = dbTax != null ? dbTax.Name : "Default";
                            if (taxGroup.TryGetValue(dbTaxName, out var val))
                            {
                                taxGroup[dbTaxName] = val + itemTax.Tax;
                            }
                            else
                            {
                                taxGroup.Add(dbTaxName, itemTax.Tax);
                            }

                            itemTaxes.Add(itemTax);
                        }
                    }
                    //rebate
                    if ((string.IsNullOrEmpty(orderItem.ItemId) || orderItem.ItemId == "0") && orderItem.Taxes == null)
                    {
                        var dbTax = GlobalCache.Tax.DefaultTax;
                        if (dbTax != null)
                        {
                            var taxValue = dbTax.Value;
                            var overflowValue = orderItem.OverflowAmount;
                            if (overflowValue > 0)
                            {
                                if (originalFinalItemTotal - overflowValue > 0)
                                {
                                    ItemTotalCalc = OrderItemTotalCalc - overflowValue * orderItem.Quantity;
                                }
                                else
                                {
                                    ItemTotalCalc = 0;
                                }
                            }
                            var itemTax = new OrderItemTax
                            {
                                OrderId = orderItem.OrderId,
                                OrderItemId = orderItem.Id,
                                ItemId = orderItem.ItemId,
                                TaxId = dbTax.Id,
                                Tax = (taxValue * ItemTotalCalc * (decimal)0.01),
                                Value = taxValue
                            };
                            ItemTaxTotal += itemTax.Tax;
                            var dbTaxName = GlobalCache.Tax.Taxes?.FirstOrDefault(t => t.Id == dbTax.Id);
                            // The fallback key here is "Unknown", while returned lines use
                            // "Default". When the name is not found, sale and return amounts
                            // therefore go to separate keys.
                            var taxName = dbTaxName != null ? dbTaxName.Name : "Unknown";
                            if (taxGroup.TryGetValue(taxName, out var val))
                            {
                                taxGroup[taxName] = val + itemTax.Tax;
                            }
                            else
                            {
                                taxGroup.Add(taxName, itemTax.Tax);
                            }

                            itemTaxes.Add(itemTax);
                        }
                    }
                    // TotalTax holds only sale-item tax; returned tax is subtracted after
                    // clamping.
                    TotalTax += ItemTaxTotal;
                }
                //bottle
                if (orderItem.BottleDeposit > 0)
                {
                    var quantity = orderItem.Quantity;
                    if (orderItem.Unit != null)
                        quantity = orderItem.Quantity * orderItem.Unit.Quantity;
                    BottleDepositAmount = orderItem.BottleDeposit * quantity;
                    orderItem.BottleDepositAmount = BottleDepositAmount;
                }

                #region ebt
                if (orderItem.IsEbt == 1)
                {
                    var itemTotal = OrderItemTotalCalc;
                    // CDP applies only when IsCdpAccount is 1 and the rate is positive. Mode 0
                    // takes the rate off the net total, mode 1 divides it out, and mode 2 or any
                    // other mode keeps the total. Example: net 10.00 at rate 0.04 gives 9.60 in
                    // mode 0 and about 9.6154 in mode 1.
                    if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 0)
                    {
                        itemTotal = (OrderItemTotalCalc * (1 - GlobalCache.ParameterCache.CdpRate));
                    }


                    if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 1)
                    {
                        itemTotal = (OrderItemTotalCalc / (1 + GlobalCache.ParameterCache.CdpRate));
                    }

                    if (GlobalCache.ParameterCache.IsCdpAccount == 1 && GlobalCache.ParameterCache.CdpRate > 0 && GlobalCache.ParameterCache.IsItemPriceWithCdp == 2)
                    {
                        itemTotal = (OrderItemTotalCalc);
                    }
                    ebtTotal += itemTotal + BottleDepositAmount;
                    ebtTax += ItemTaxTotal;
                    // This discount sum uses the item's Discount field alongside the coupon,
                    // promotion and loyalty amounts, not DiscountDetail.Total.
                    ebtDiscountAmount += (orderItem.PromotionDiscount + orderItem.LoyaltyPromotionDiscount + orderItem.CouponDiscount + orderItem.Discount);
                }
                #endregion

                if (orderItem.Languages == null || !orderItem.Languages.Any())
                    orderItem.Languages = DB.Select<MenuLanguage>().Where(lng => lng.ItemId == orderItem.ItemId)
                                        .Where(l => l.Key == "menu_item").ToList();
                orderItem.Tax = ItemTaxTotal;
                // After this an item's Taxes is never null, so later readers can enumerate it.
                if (orderItem.Taxes == null)
                    orderItem.Taxes = new List<OrderItemTax>();
                if (itemTaxes.Any())
                    orderItem.Taxes = itemTaxes;
                if (orderItem.SkuId != null)
                {
                    var sku = DB.Select<MenuItemSku>().Where(s => s.Id == orderItem.SkuId).ToOne();
                    orderItem.ItemSku = sku;
                    // A SKU id with no matching row clears ItemSku and sets stock and stock-out to
                    // 0.
                    orderItem.Stock = sku?.SkuStock ?? 0;
                    orderItem.IsStockOut = sku?.IsStockOut ?? 0;
                }
                TotalOrder += OrderItemTotalCalc + BottleDepositAmount;

            }

            if (order.Transactions != null)
            {
                // Only transactions with Status 1 and TransType 1 (Sale in TransactionType) count
                // toward CDP and paid amounts. EBT paid also requires EdcType "EBT".
                order.TotalCDP = order.Transactions.Where(t => t.Status == 1
                                              && t.TransType == 1
                                                && t.CDP > 0)
            .Sum(o => o.CDP);

                TotalPaid = order.Transactions.Where(t => t.Status == 1
                                              && t.TransType == 1)
            .Sum(o => o.ApproveAmount);
                ebtPaid = order.Transactions.Where(t => t.Status == 1
                                              && t.TransType == 1 && t.EdcType == "EBT")
            .Sum(o => o.ApproveAmount);

                // Tips are summed over every transaction regardless of status. Each transaction's
                // Tips must be non-null, since Sum on a null source throws ArgumentNullException.
                order.Tips = order.Transactions.Sum(t => t.Tips.Sum(tt => tt.Tips));
            }
            else
            {
                // With no transactions, TotalPaid and the EBT paid amount stay 0 and Tips keeps
                // its incoming value.
                order.TotalCDP = 0;
            }

            // Clamping happens before returns are subtracted, so the net can still go negative.
            // Example: sales of 5.00 and returns of 8.00 give a TotalOrder of -3.00.
            if (TotalOrder < 0)
            { TotalOrder = 0; }
            if (TotalTax < 0)
            { TotalTax = 0; }
            #endregion

            TotalOrder -= exchangeSubtotal;
            TotalTax -= exchangeTax;
            // AwayFromZero rounds 2.345 to 2.35. The later lottery and discount roundings use the
            // default to-even mode, which gives 2.34.
            TotalOrder = Math.Round(TotalOrder, 2, MidpointRounding.AwayFromZero);
            TotalTax = Math.Round(TotalTax, 2, MidpointRounding.AwayFromZero);
            order.CDP = Math.Round(order.CDP, 2, MidpointRounding.AwayFromZero);
            order.Subtotal = Math.Round(TotalOrder, 2, MidpointRounding.AwayFromZero);
            order.EbtItemTotal = Math.Round(ebtTotal, 2, MidpointRounding.AwayFromZero);
            order.EbtTaxTotal = Math.Round(ebtTax, 2, MidpointRounding.AwayFromZero);
            order.EbtDiscount = Math.Round(ebtDiscountAmount, 2, MidpointRounding.AwayFromZero);
            // EbtTotal is the EBT-eligible amount still unpaid. Example: ebtTotal 12.50 with 10.00
            // paid by EBT gives 2.50. It goes negative when more than the eligible amount was
            // paid.
            order.EbtTotal = Math.Round(ebtTotal - ebtPaid, 2, MidpointRounding.AwayFromZero);
            order.EbtPaid = Math.Round(ebtPaid, 2, MidpointRounding.AwayFromZero);
            order.TotalPaid = Math.Round(TotalPaid, 2, MidpointRounding.AwayFromZero);
            order.Tax = TotalTax;
            // A null lottery list is replaced with an empty one, so the order always carries a
            // list.
            if (order.Lotteries == null)
                order.Lotteries = new List<OrderLotteryModel>();
            if (order.Lotteries.Any())
            {
                decimal lotteryTotal = 0;
                foreach (var lotteryItem in order.Lotteries)
                {
                    // Lottery lines add Total × Quantity with no tax, and their quantities count
                    // toward ItemQuantity.
                    lotteryTotal += lotteryItem.Total * lotteryItem.Quantity;
                    itemQuantity += lotteryItem.Quantity;
                }
                TotalOrder += lotteryTotal;
                order.Subtotal = Math.Round(TotalOrder, 2);
            }

            // Order total before the order discount. Example: subtotal 20.00, tax 1.78 and coupon
            // order discount 1.00 give 20.78.
            var Subtotal = TotalOrder + TotalTax - order.CouponOrderDiscount - order.PromotionOrderDiscount;
            order.Total = Subtotal;

            // order.Total holds the pre-discount total when this runs, and the discount it settles
            // is read back from order.OrderDiscount.
            DiscountOrder(orderModel);
            orderDiscount = order.OrderDiscount;
            if (CalculateType == 0 && order.OrderDiscount > 0)
            {
                // The percentage is the share of the total that is kept. Example: a discount of
                // 2.00 on 20.00 gives 0.90. A total of 0 with a positive discount throws
                // DivideByZeroException.
                orderModel.OrderDiscountPercentage = 1 - order.OrderDiscount / Subtotal;
            }
            Subtotal = Subtotal - orderDiscount;
            Subtotal = Math.Round(Subtotal, 2, MidpointRounding.AwayFromZero);

            // For saved orders the transaction list is replaced by Status 1 rows from the
            // database, with their tips. The paid totals above were already taken from the
            // incoming list.
            if (orderModel.Id != null && !string.IsNullOrEmpty(orderModel.Id))
            {

                var transactions = DB.Select<Transactions>()
                        .Where(t => t.OrderId == orderModel.Id)
                        .Where(t => t.Status == 1)
                        .IncludeMany(t => t.Tips)
                        .ToList();
                foreach (var item in transactions)
                {
                    // A TransType 16 row with a reference id takes its amounts, CDP, SDP, tips and
                    // change from the referenced transaction. That transaction must exist, or the
                    // copy throws NullReferenceException.
                    if (item.TransType == 16 &&
                        item.TransRefId != null && !string.IsNullOrEmpty(item.TransRefId)
                        )
                    {
                        var refTransaction = DB.Select<Transactions>(item.TransRefId)
                                            .IncludeMany(t => t.Tips)
                                            .ToOne();
                        item.CDP = refTransaction.CDP;
                        item.SDP = refTransaction.SDP;
                        item.Amount = refTransaction.Amount;
                        item.ApproveAmount = refTransaction.ApproveAmount;
                        item.Tips = refTransaction.Tips;
                        item.Change = refTransaction.Change;
                    }
                }
                order.Transactions = transactions;
            }
            // ShowSavedTotal becomes 1 only when the SHOW_TOTAL_SAVED parameter exists with status
            // 1; otherwise it is 0.
            var parameter = GlobalCache.ParameterCache.Parameters.Where(p => p.Key == SettingParameterEnum.ParameterKeys.SHOW_TOTAL_SAVED.ToString()).FirstOrDefault();
            order.ShowSavedTotal = (sbyte)0;
            if (parameter != null && parameter.Status == (sbyte)1)
            {
                order.ShowSavedTotal = parameter.Status;
            }
            order.TaxGroup = taxGroup;
            order.ItemQuantity = itemQuantity;
            // Return figures are reported as negatives with to-even rounding. Example: exchangeTax
            // 0.645 rounds to 0.64 and is stored as -0.64.
            order.ExchangeEbtTax = Math.Round(exchangeEbtTax, 2) * (-1);
            order.ExchangeEbtTotal = Math.Round(exchangeEbtTotal, 2) * (-1);
            order.ExchangeTax = Math.Round(exchangeTax, 2) * (-1);
            order.ExchangeTotal = Math.Round(exchangeTotal, 2) * (-1);
            order.CouponDiscount = Math.Round(couponDiscount, 2);
            order.PromotionDiscount = Math.Round(promotionDiscount, 2);
            order.LoyaltyDiscount = Math.Round(loyaltyDiscount, 2);
            order.CouponOrderDiscount = Math.Round(order.CouponOrderDiscount, 2);
            order.PromotionOrderDiscount = Math.Round(order.PromotionOrderDiscount, 2);
            order.ItemDiscount = Math.Round(TotalItemsDiscount, 2);
            order.OrderDiscount = Math.Round(orderDiscount, 2);
            // Final total after the order discount, rounded AwayFromZero. It replaces the
            // pre-discount value set earlier.
            order.Total = Subtotal;
            return orderModel;
        }
    }
}
