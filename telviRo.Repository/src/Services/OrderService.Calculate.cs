/*
 * Computes an order's totals and the amounts for cash, card and EBT, and how much a refund gives
 * back. CalculateOrder reloads the order's status-1 transactions, may group items, then runs an
 * item pass on a deep copy and an order pass. From the totals and those transactions it derives
 * CDP amounts, subtracts what has been paid, and rounds the results. CalculateItem runs
 * CalculateOrder on the cached order before and after the requested refund quantities and returns
 * the difference. CalculateOrder stores its calculateType argument in the shared CalculateType
 * property, and the totals step reads it.
 */
using telviRo.Common;
using static telviRo.Common.DB.MySqlORM;
using telviRo.Common.Extensions;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Terminals;
using telviRo.Repository.GlobalCache;
using FreeSql.Internal;

namespace telviRo.Repository.Services;

    public partial class OrderService
    {
        // 0: 所有折扣计算
        // 1: 过滤折扣计算 计算总额排除订单折扣 优惠促销折扣等
        sbyte CalculateType { get; set; }

        /// <summary>
        /// Starts a background task and does not wait for it; the task loads the customer's
        /// transaction list from MySqlGeneral only when the customer exists and has no list yet.
        /// </summary>
        private void RenewLevel(OrderModel orderModel)
        {
            Task.Run(() =>
            {
                var customerModel = orderModel.Order.Customer;

                if (customerModel == null) return;

                if (customerModel.Transactions == null)
                    customerModel.Transactions = new MySqlGeneral().GetCustomerTranList(customerModel.Id);


            });
        }


        /// <summary>
        /// 计算订单金额
        /// </summary>
        /// <param name="orderModel"></param>
        /// <returns></returns>
        public OrderModel CalculateOrder(OrderModel orderModel, sbyte calculateType = 0)
        {
            // Stored on the instance before any other step because the payment branch near the end
            // reads it; each call replaces the value left by the previous call.
            CalculateType = calculateType;
            if (orderModel.Order == null) return orderModel;

            if (orderModel.Order.Transactions == null) orderModel.Order.Transactions = new List<Transactions>();
            // Replaces the list with this order's status-1 transactions from the database, tips
            // included; the payment sums below filter only this list.
            orderModel.Order.Transactions = DB.Select<Transactions>()
                .Where(o => o.Status == 1)
                .Where(t => t.OrderId == orderModel.Order.Id)
                .IncludeMany(t => t.Tips, null)
                .ToList();

            orderModel.Order.IsShowDualPricing = ParameterCache.IsShowDualPricing;

            // Grouping replaces orderModel, so every later read of orderModel, including the
            // transaction sums, uses the grouped model.
            if (ParameterCache.IsGroupByItems == 1)
            {
                orderModel = GroupItems(orderModel);
            }

            // The item pass returns a deep copy, so result and orderModel are separate objects
            // from here on.
            var result = CalculateOrderItemProcess(orderModel);
            result = CalculateOrderProcess(result);

            var cdpD = 0.00m;
            if (orderModel.Order.AdjustFee > 0)
                cdpD = ParameterCache.CdpRate * orderModel.Order.AdjustFee;

            result.IsCdpAccount = ParameterCache.IsCdpAccount;

            // Only when items, exchange items and lotteries are all null or empty are the order
            // and model totals forced to zero.
            if (result.Order?.Items == null || !result.Order.Items.Any())
                if (result.Order?.ExchangeItems == null || !result.Order.ExchangeItems.Any())
                    if (result.Order?.Lotteries == null || !result.Order.Lotteries.Any())
                    {
                        result.Order.ItemDiscount = 0;
                        result.Order.OrderDiscount = 0;
                        result.Order.Subtotal = 0;
                        result.Order.Tax = 0;
                        result.Order.Total = 0;
                        result.Order.EbtTotal = 0;
                        result.Order.EbtItemTotal = 0;
                        result.Order.EbtTaxTotal = 0;
                        result.Order.EbtDiscount = 0;
                        result.Order.EbtPaid = 0;
                        result.Order.ExchangeTax = 0;
                        result.Order.ExchangeTotal = 0;
                        result.Order.ExchangeEbtTax = 0;
                        result.Order.ExchangeEbtTotal = 0;
                        result.Order.EbtTaxTotal = 0;
                        result.Order.TotalPaid = 0;

                        result.ItemQuantity = 0;
                        result.Subtotal = 0;
                        result.Tax = 0;
                        result.EbtTotal = 0;
                        result.CashTotal = 0;
                        result.CardTotal = 0;
                        result.SaveTotal = 0;
                    }


            var cdpTotalItem = 0.00m;
            var cdpTotalFee = 0.00m;
            var cdpTotalTips = 0.00m;
            var cdpTotalTax = 0.00m;

            // Lottery amounts are kept out of every CDP base below; for example lines of 5 × 2 and
            // 1 × 3 give 13.
            var lotteryTotal = result.Order.Lotteries!.Sum(l => l.Total * l.Quantity);

            var feeTotal = result.Order.AdjustFee;

            // CDP already taken: the sum of positive CDP values on status-1, TransType-1
            // transactions. It is added to the savings total unless mode 2 or 3 sets it to zero.
            var cdpPaid = orderModel.Order.Transactions
                .Where(t => t.Status == 1 && t.TransType == 1 && t.CDP > 0)
                .Sum(t => t.CDP);

            // CDP划扣的签账清零金额
            var cdpPaidZero = orderModel.Order.Transactions
                .Where(t => t.Status == 1 && t.TransType == 1 && t.SDP > 0)
                .Sum(t => t.SDP);

            // CDP退款
            var cdpRefund = orderModel.Order.Transactions
                .Where(t => t.Status == 1 && t.TransType == 1 && t.CDP < 0)
                .Sum(t => Math.Abs(t.CDP));

            // 签账总额
            var debitTotal = orderModel.Order.Transactions
                .Where(t => t.Status == 1 && t.TransType == 1 && t.TenderType == 2 && t.TerminalTenderType == 0)
                .Sum(t => t.ApproveAmount);


            // CDP amounts are computed only when the CDP account is on and the rate is above zero;
            // IsItemPriceWithCdp picks one of four formulas.
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0M)
            {
                // Modes 0 and 1 give the same value, since x·r/(1+r) equals x − x/(1+r): with a
                // base of 110 and a rate of 0.1 both give 10.
                if (ParameterCache.IsItemPriceWithCdp == 0)
                    cdpTotalItem = ((result.Order.Total - lotteryTotal) * ParameterCache.CdpRate) /
                                   (1 + ParameterCache.CdpRate);
                if (ParameterCache.IsItemPriceWithCdp == 1)
                    cdpTotalItem = (result.Order.Total - lotteryTotal) -
                                   (result.Order.Total - lotteryTotal) / (1 + ParameterCache.CdpRate);

                // 包含CDP总额 上税 服务费名下指定的CDP
                if (ParameterCache.IsItemPriceWithCdp == 2)
                {
                    // Mode 2 adds the rate on top of the base (100 × 0.1 = 10) as a fee, and sets
                    // cdpPaid to zero so it is not counted as savings.
                    cdpTotalFee = (result.Order.Total - lotteryTotal) * ParameterCache.CdpRate;
                    cdpPaid = 0;
                }

                // 从订单支付中扣除CDP款
                if (ParameterCache.IsItemPriceWithCdp == 3)
                {
                    // Mode 3 uses the rate itself as a flat fee when the total is positive, and
                    // takes the CDP-cleared amounts out of the debit total.
                    cdpTotalFee = result.Order.Total > 0 ? ParameterCache.CdpRate : 0;
                    cdpPaid = 0;
                    debitTotal = debitTotal - cdpPaidZero;
                }
            }

            // This setting is checked on its own, so debit payments with terminal tender type 1
            // are added even when the CDP account is off.
            if (ParameterCache.IsCdpForDebit == 1)
                debitTotal += orderModel.Order.Transactions
                    .Where(t => t.Status == 1 && t.TransType == 1 && t.TenderType == 2 && t.TerminalTenderType == 1)
                    .Sum(t => t.ApproveAmount);

            // Payments that are neither EBT nor debit; for example 120 paid with 20 EBT and 30
            // debit gives 70.
            var paidTotal = result.Order.TotalPaid - result.Order.EbtPaid - debitTotal;
            var cashTotal = debitTotal * (1 - ParameterCache.CdpRate);
            // Default conversions, used when no mode below overrides them: at a rate of 0.04, 96
            // paid gives a card amount of 100.
            var cardTotal = paidTotal / (1 - ParameterCache.CdpRate);

            var cdpFeeTotal = 0.00m;
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0)
            {
                if (ParameterCache.IsItemPriceWithCdp == 0)
                {
                    // Mode 0 reverses the default direction: debit is divided by (1 + rate) and
                    // other payments are multiplied by it.
                    cashTotal = debitTotal / (1 + ParameterCache.CdpRate);
                    cardTotal = paidTotal * (1 + ParameterCache.CdpRate);
                }
            }


            // The adjustment fee is counted with EBT payments both here and in ebtPaid, which is
            // subtracted from the cash total below.
            var ebtTotal = (result.Order.EbtPaid + feeTotal) / (1 - ParameterCache.CdpRate);
            var ebtPaid = result.Order.EbtPaid + feeTotal;


            // Modes 1 and 2 run the same code. Cash and card are overridden only when the base is
            // positive, so zero or negative bases keep the default formulas above.
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 &&
                ParameterCache.IsItemPriceWithCdp == 1)
            {
                if (debitTotal > 0) cashTotal = debitTotal / (1 + ParameterCache.CdpRate);
                if (paidTotal > 0) cardTotal = paidTotal * (1 + ParameterCache.CdpRate);
                ebtTotal = (result.Order.EbtPaid + feeTotal) * (1 + ParameterCache.CdpRate);
                // The fee plus its CDP share; this is subtracted from the tax to give TaxPay.
                cdpFeeTotal = feeTotal * (1 + ParameterCache.CdpRate);
            }

            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 &&
                ParameterCache.IsItemPriceWithCdp == 2)
            {
                if (debitTotal > 0) cashTotal = debitTotal / (1 + ParameterCache.CdpRate);
                if (paidTotal > 0) cardTotal = paidTotal * (1 + ParameterCache.CdpRate);
                ebtTotal = (result.Order.EbtPaid + feeTotal) * (1 + ParameterCache.CdpRate);
                cdpFeeTotal = feeTotal * (1 + ParameterCache.CdpRate);
            }


            // Mode 3 recomputes paidTotal without the CDP-cleared amounts. debitTotal was already
            // reduced by the same amounts, and every amount is used without rate scaling.
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 &&
                ParameterCache.IsItemPriceWithCdp == 3)
            {
                paidTotal = (result.Order.TotalPaid - result.Order.EbtPaid - debitTotal) - cdpPaidZero;
                if (debitTotal > 0) cashTotal = debitTotal;
                cardTotal = paidTotal;
                ebtTotal = result.Order.EbtPaid;
            }


            var totalItems = (decimal)result.Order.ItemQuantity;
            var subtotal = result.Order.Subtotal;
            var tax = result.Order.Tax;
            var taxPay = result.Order.Tax - cdpFeeTotal;
            // The EBT total includes exchange-item EBT.
            var ebtTotalOrder = result.Order.EbtTotal + result.Order.ExchangeEbtTotal;
            // Cash price minus what has been paid. In mode 0 with a total of 110, a rate of 0.1
            // and no payments, this gives 100, while the card line below gives 110.
            var cashTotalOrder = result.Order.Total - cdpTotalItem - paidTotal - ebtPaid - cashTotal;
            var cartTotalOrder = result.Order.Total - ebtTotal - debitTotal - cardTotal + cdpTotalFee;

            // Savings add the adjustment fee and any CDP already taken to every discount kind.
            var saveTotal = result.Order.ItemDiscount + result.Order.AdjustFee + result.Order.OrderDiscount +
                            result.Order.PromotionDiscount + result.Order.PromotionOrderDiscount +
                            result.Order.CouponDiscount + result.Order.LoyaltyDiscount + cdpPaid;

            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0 &&
                ParameterCache.IsItemPriceWithCdp == 3)
            {
                // Mode 3 also subtracts the adjustment fee from the card amount still due.
                cartTotalOrder = result.Order.Total - ebtTotal - feeTotal - debitTotal - cardTotal +
                                 cdpTotalFee;
            }


            // With calculate type 1, payments are ignored and the full cash and card prices are
            // returned; CalculateItem uses this to compare item sets.
            if (CalculateType == 1)
            {
                cashTotalOrder = result.Order.Total - cdpTotalItem;
                cartTotalOrder = result.Order.Total + cdpTotalFee;
            }

            // Negative amounts due are clamped to zero only when PaymentStatus is 1; otherwise
            // they stay negative.
            if (orderModel.Order.PaymentStatus == 1)
            {
                if (cashTotalOrder < 0) cashTotalOrder = 0;
                if (cartTotalOrder < 0) cartTotalOrder = 0;
            }

            // If either amount is exactly zero, cash, card and EBT are all reported as zero.
            if (cashTotalOrder == 0 || cartTotalOrder == 0)
            {
                cashTotalOrder = 0;
                cartTotalOrder = 0;
                ebtTotalOrder = 0;
            }

            if (result.Order.Customer != null)
            {
                // Reloads the customer row but keeps the loyalty promotions already on the order;
                // if no row is found, the existing customer object stays.
                var customer = DB.Select<LoyaltyCustomers>().Where(c => c.Id == result.Order.Customer.Id).ToOne();
                if (customer != null)
                {
                    customer.LoyaltyPromotions = result.Order.Customer.LoyaltyPromotions;
                    result.Order.Customer = customer;
                }
            }

            result.ItemQuantity = totalItems;
            // Math.Round with two digits uses banker's rounding by default, so 2.345 becomes 2.34;
            // the item quantity is not rounded.
            result.Subtotal = Math.Round(subtotal, 2);
            result.Tax = Math.Round(tax, 2);
            result.TaxPay = Math.Round(taxPay, 2);
            result.EbtTotal = Math.Round(ebtTotalOrder, 2);
            result.CashTotal = Math.Round(cashTotalOrder, 2);
            result.CardTotal = Math.Round(cartTotalOrder, 2);
            result.SaveTotal = Math.Round(saveTotal, 2);

            // The reported CDP is the item-price portion plus the fee portion; at most one of them
            // is non-zero in any mode.
            result.CdpTotal = Math.Round(cdpTotalItem + cdpTotalFee, 2);

            return result;
        }

        /// <summary>
        /// 计算退款项目金额
        /// </summary>
        /// <param name="orderModel"></param>
        /// <returns></returns>
        public OrderModel CalculateItem(OrderModel orderModel)
        {
            // The cached order is found by RedisId; if none is found the method throws instead of
            // returning zero amounts.
            var orderLists = new OrderLists();
            orderLists.RedisKey = orderModel.RedisId;
            var redisOrder = GetRedisOrder(orderLists);
            if (redisOrder.Order == null) throw new InvalidOperationException("Order Not Found");
            // Recalculates in type 1 so later totals are full prices; redisOrder now refers to the
            // computed copy.
            redisOrder = CalculateOrder(redisOrder, 1);

            // Refunds already recorded for the requested order id; for each item only the first
            // matching refund row is subtracted.
            var refunds = DB.Select<OrderItemRefunds>().Where(i => i.OrderId == orderModel.Order.Id).ToList();
            var removeItems = new List<OrderItemModel>();

            foreach (var item in redisOrder.Order.Items)
            {
                var refund = refunds.FirstOrDefault(i => i.RefId == item.Id);
                if (refund != null)
                {
                    item.Quantity -= refund.Quantity;
                }

                // Only items at exactly zero are removed; a negative quantity stays in the list.
                if (item.Quantity == 0) removeItems.Add(item);
            }

            redisOrder.Order.Items.RemoveAll(i => removeItems.Contains(i));
            // Totals after earlier refunds. CashTotal and CardTotal are decimals captured now, so
            // the quantity changes below do not alter them.
            var beforeModel = CalculateOrder(redisOrder, 1);

            foreach (var item in redisOrder.Order.Items)
            {
                var refundItem = orderModel.Order.Items.FirstOrDefault(i => i.Id == item.Id);
                if (refundItem != null)
                {
                    // The requested refund quantity is subtracted from the matching item;
                    // removeItems still holds the earlier entries, and removing them again does
                    // nothing.
                    item.Quantity -= refundItem.RefundQuantity;
                }

                if (item.Quantity == 0) removeItems.Add(item);
            }

            redisOrder.Order.Items.RemoveAll(i => removeItems.Contains(i));
            var afterModel = CalculateOrder(redisOrder, 1);

            // The refund is the drop in the full price: a cash total of 50 before and 30 after
            // gives 20.
            var cashTotal = beforeModel.CashTotal - afterModel.CashTotal;
            var cardTotal = beforeModel.CardTotal - afterModel.CardTotal;

            // Scaled by the order discount percentage only when it is positive and DiscountValue
            // is not a percentage by IsPercentage.
            if (redisOrder.OrderDiscountPercentage > 0 &&
                !HelperFunctions.IsPercentage(redisOrder.Order.DiscountValue))
            {
                cashTotal *= redisOrder.OrderDiscountPercentage;
                cardTotal *= redisOrder.OrderDiscountPercentage;
            }

            // The amounts are written onto the request model, not onto the cached order.
            orderModel.CashTotal = cashTotal;
            orderModel.CardTotal = cardTotal;

            return orderModel;
        }

        /// <summary>
        /// 计算订单项目金额
        /// </summary>
        /// <returns></returns>
        private OrderModel CalculateOrderItemProcess(OrderModel RawOrderModel)
        {
            // Works on a deep copy so the caller's model keeps its values; all later steps and the
            // returned model use the copy.
            var orderModel = RawOrderModel.DeepClone();

            // Marks the copy as a CDP order and records the mode, using the same condition as the
            // CDP blocks in CalculateOrder.
            if (ParameterCache.IsCdpAccount == 1 && ParameterCache.CdpRate > 0)
            {
                orderModel.IsCdpOrder = true;
                orderModel.IsItemPriceWithCdp = ParameterCache.IsItemPriceWithCdp;
            }

            var itemDiscount = 0.00m;
            var couponItemDiscount = 0.00m;
            var promotionItemDiscount = 0.00m;
            var loyaltyPromotionItemDiscount = 0.00m;
            var totalItems = 0;


            if (orderModel.Order.ExchangeItems != null)
            {
                foreach (var exItem in orderModel.Order.ExchangeItems)
                {
                    exItem.Total = GetItemTotal(exItem);
                }
            }


            foreach (var item in orderModel.Order.Items)
            {
                // Item totals are set before the discount passes, which then run on the copy in
                // the fixed order shown.
                item.Total = GetItemTotal(item);
            }

            // 订单折扣项目
            DiscountOrderItems(orderModel);

            // Promotion折扣 
            DiscountPromotionItems(orderModel);

            // 优惠券折扣
            DiscountCouponItems(orderModel);

            // 会员折扣
            LoyaltyPromotionItems(orderModel);


            foreach (var item in orderModel.Order.Items)
            {
                totalItems += item.Quantity;

                var discount = 0.00m;
                if (item.DiscountDetail != null)
                {
                    discount = item.DiscountDetail.Total;
                    itemDiscount += item.DiscountDetail.Total;
                }

                if (item.CouponDiscount > 0)
                {
                    couponItemDiscount += item.CouponDiscount;
                }

                if (item.PromotionDiscount > 0)
                {
                    // A promotion discount larger than the item total is capped at that total and
                    // written back to the item: a total of 3.00 with a discount of 5.00 keeps
                    // 3.00.
                    if (item.Total < item.PromotionDiscount)
                        item.PromotionDiscount = item.Total;
                    promotionItemDiscount += item.PromotionDiscount;
                }

                if (item.LoyaltyPromotionDiscount > 0)
                {
                    loyaltyPromotionItemDiscount += item.LoyaltyPromotionDiscount;
                }
            }

            return orderModel;
        }
    }
