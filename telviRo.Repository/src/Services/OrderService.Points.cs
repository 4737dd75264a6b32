/*
 * Awards and reverses loyalty points for an order and recomputes the customer's level from the
 * result. UpdatePoints turns qualifying payment transactions into truncated points using the POINT
 * rule, logs each award and adds it to both Points and SalesPoints. It then marks the order
 * collected so that later calls skip it. UpdateRefundPoints subtracts points computed from the
 * POINT_REDEEM rule. UpdateCustomerLevel reads SalesPoints, the total that UpdatePoints raises and
 * that UpdateRefundPoints does not lower, to pick a level.
 */
using System;
using System.Linq;
using telviRo.Common;
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using Newtonsoft.Json.Linq;

namespace telviRo.Repository.Services
{
    /// <summary>
    /// 订单明细服务
    /// </summary>
    public partial class OrderService
    {
        /// <summary>
        /// 退款更新会员积分
        /// </summary>
        /// <param name="orderModel"></param>
        public void UpdateRefundPoints(RefundItemModel orderModel)
        {
            // Only cash, credit card and "other" payments take part in the refund reversal; mobile
            // payments are not listed here, unlike in UpdatePoints.
            int[] tenderTypes = new int[] { (int)TenderType.CASH, (int)TenderType.CREDITCARD, (int)TenderType.OTHER };
            var transactions = MySqlORM.DB.Select<Transactions>().Where(x => x.OrderId == orderModel.OrderId).Where(x => x.TransType == (int)TransType.PAYMEN).ToList();
            transactions = transactions.Where(x => tenderTypes.Contains(x.TenderType)).ToList();

            // When no POINT_REDEEM rule exists, nothing is logged or deducted.
            var redeemRule = MySqlORM.DB.Select<LoyaltyRules>().ToList().Where(x => x.Name == "POINT_REDEEM").FirstOrDefault();
            if (redeemRule != null)
            {
                var json = JObject.Parse(redeemRule.Data);
                MySqlORM.DB.Transaction(() =>
                {
                    foreach (var item in transactions)
                    {
                        // The rule's Data is JSON holding VALUE and COST, giving points per
                        // currency unit; a COST of zero makes this division throw inside the
                        // transaction.
                        var costPoint = decimal.Parse(json["VALUE"].ToString()) / decimal.Parse(json["COST"].ToString());
                        // For example, VALUE 1, COST 10 and an ApproveAmount of 25.50 give 2.55,
                        // which truncates to 2 points.
                        var points = item.ApproveAmount * costPoint;
                        // 向下取整
                        points = Math.Truncate(points);

                        //新增会员积分日志
                        var loyaltyPointsLog = new LoyaltyPointsLogs();
                        loyaltyPointsLog.CustomerId = orderModel.CustomerId;
                        loyaltyPointsLog.OrderId = orderModel.OrderId;
                        // Each log row takes the order-level RedeemTotal as Cost, not the amount
                        // of the individual transaction.
                        loyaltyPointsLog.Cost = orderModel.RedeemTotal;
                        loyaltyPointsLog.Point = points;
                        loyaltyPointsLog.Status = 1;
                        MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);

                        // 更新会员积分
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                            .Set(c => c.Points, c => c.Points - points)
                            .Where(c => c.Id == loyaltyPointsLog.CustomerId)
                            .ExecuteAffrows();
                    }
                });
            }
        }

        /// <summary>
        /// 积分更新
        /// </summary>
        /// <param name="orderModel"></param>
        public void UpdatePoints(OrderModel orderModel)
        {

            // The query keeps settled, non-voided, online payments with status 1 and excludes
            // meal-voucher and mobile-payment card types; when IsUpONTAP is false it also requires
            // a PaymentTransactionId.
            var transactions = MySqlORM.DB.Select<Transactions>().Where(x => x.OrderId == orderModel.Order.Id)
                .Where(x => x.Pending == TransPending.NO).Where(x => x.Voided == (int)TransVoided.NO).Where(x => x.Status == 1)
                .Where(x => x.TransType == (int)TransType.PAYMEN).Where(x => x.IsOffline == 0)
                .Where(x => x.CardType != (int)CardType.MealVoucher.GetHashCode() && x.CardType != (int)CardType.MobilePayment.GetHashCode())
                .Where(x => RouteHelper.IsUpONTAP == true || (x.PaymentTransactionId != null && RouteHelper.IsUpONTAP == false)).ToList();

            // Unlike in the refund path, MOBILEPAYMENT is an accepted tender type here, although
            // the card-type filter above still drops mobile-payment cards.
            int[] tenderTypes = new int[] { (int)TenderType.CASH, (int)TenderType.CREDITCARD, (int)TenderType.OTHER, (int)TenderType.MOBILEPAYMENT };
            transactions = transactions.Where(x => tenderTypes.Contains(x.TenderType) && x.TransType == (int)TransType.PAYMEN).ToList();
            decimal result = 0;

            if (orderModel.IsCollected == Common.BizEnum.IsCollected.UNCOLLECTED.GetHashCode())
            {
                MySqlORM.DB.Transaction(() =>
                {
                    foreach (var item in transactions)
                    {
                        decimal numbers = 0;
                        if (new[] { (int)TenderType.CASH, (int)TenderType.CREDITCARD, (int)TenderType.OTHER, (int)TenderType.MOBILEPAYMENT }.Contains(item.TenderType) && item.TransType == (int)TransType.PAYMEN)
                        {
                            numbers = item.Amount;
                        }

                        // Zero or negative amounts earn nothing and write no log row.
                        if (numbers > 0)
                        {
                            // The rules table is reloaded for every qualifying transaction, and a
                            // missing POINT rule skips the award without stopping the loop.
                            var rules = MySqlORM.DB.Select<LoyaltyRules>().ToList();
                            var rulesPoint = rules.Where(r => r.Name == "POINT").FirstOrDefault();
                            if (rulesPoint != null)
                            {
                                decimal points = 0;
                                var json = JObject.Parse(rulesPoint.Data);
                                var costPoint = decimal.Parse(json["VALUE"].ToString()) / decimal.Parse(json["COST"].ToString());
                                // For example, an amount of 37.80 at VALUE 1 and COST 1, with a
                                // SalesPointRate of 2, gives 75.6, which truncates to 75.
                                points = numbers * costPoint;
                                //积分倍率
                                if (orderModel.Order.SalesPointRate >= 1) points *= orderModel.Order.SalesPointRate;
                                // 向下取整
                                points = Math.Truncate(points);

                                //新增会员积分日志
                                var loyaltyPointsLog = new LoyaltyPointsLogs();
                                loyaltyPointsLog.Type = 1;
                                loyaltyPointsLog.CustomerId = orderModel.Order.CustomerId;
                                loyaltyPointsLog.OrderId = orderModel.Order.Id;
                                loyaltyPointsLog.Cost = numbers;
                                loyaltyPointsLog.Point = points;
                                loyaltyPointsLog.Status = 1;
                                // TransId ties each log row to its payment transaction, so one
                                // order can have several award rows.
                                loyaltyPointsLog.TransId = item.Id;
                                MySqlORM.DB.GetRepository<LoyaltyPointsLogs>().InsertOrUpdate(loyaltyPointsLog);

                                // 更新会员积分
                                MySqlORM.DB.Update<LoyaltyCustomers>()
                                .Set(c => c.Points, c => c.Points + points)
                                .Set(c => c.SalesPoints, c => c.SalesPoints + points)
                                .Where(c => c.Id == loyaltyPointsLog.CustomerId)
                                .ExecuteAffrows();

                                result += points;
                            }
                        }
                    }

                    // This runs inside the same transaction callback after the loop, so the order
                    // is marked collected even when no rule or no transaction produced points.
                    MySqlORM.DB.Update<OrderLists>(orderModel.Order.Id).Set(o => o.IsCollected, 1)
                    .ExecuteAffrows();
                });
            }
        }

        /// <summary>
        /// 更新会员等级
        /// </summary>
        /// <param name="orderModel"></param>
        public void UpdateCustomerLevel(OrderModel orderModel)
        {
            MySqlORM.DB.Transaction(() =>
            {
                var customer = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Id == orderModel.Order.CustomerId).ToOne();
                if (customer != null)
                {
                    // Non-staff customers (IsStaff 0) cannot get Permission 2 levels, and staff
                    // (IsStaff 1) cannot get Permission 1 levels; other IsStaff values apply
                    // neither filter.
                    var level = MySqlORM.DB.Select<LoyaltyLevels>().WhereIf(customer.IsStaff == 0, l => l.Permission != 2)
                        .WhereIf(customer.IsStaff == 1, l => l.Permission != 1)
                    .Where(l => l.Point <= customer.SalesPoints).OrderByDescending(l => l.Point).ToOne();

                    if (level != null)
                    {
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                        .Set(c => c.Level, level.Id)
                        .Where(c => c.Id == orderModel.Order.CustomerId)
                        .ExecuteAffrows();
                    }
                    else
                    {
                        // When no level's threshold is reached, the customer's level is reset to
                        // "0".
                        MySqlORM.DB.Update<LoyaltyCustomers>()
                        .Set(c => c.Level, "0")
                        .Where(c => c.Id == orderModel.Order.CustomerId)
                        .ExecuteAffrows();
                    }
                }
            });
        }

    }
}
