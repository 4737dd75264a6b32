using System;
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 订单实体
    /// </summary>
    [System.Serializable]
    public class OrderListModel
    {
        /// <summary>
        /// 订单主键
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 是否显示双重定价标识
        /// </summary>
        public sbyte IsShowDualPricing { get; set; }

        /// <summary>
        /// 会员id
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// 会员名字
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// 会员手机号
        /// </summary>
        public string CustomerNum { get; set; }

        /// <summary>
        /// 优惠券码
        /// </summary>
        public string CouponCode { get; set; }

        /// <summary>
        /// Discount字段
        /// </summary>
        public string DiscountValue { get; set; }

        /// <summary>
        /// 是否挂起订单
        /// </summary>
        public sbyte IsHoldPayment { get; set; }

        /// <summary>
        /// 赊账账户
        /// </summary>
        public string HouseAccount { get; set; }

        /// <summary>
        /// HouseAccount预存金额账户
        /// </summary>
        public HouseAccountMember HouseAccountMember { get; set; }

        /// <summary>
        /// 交易涉及的消费金额
        /// </summary>
        public decimal CDP { get; set; }

        /// <summary>
        /// 交易总金额
        /// </summary>
        public decimal SDP { get; set; }

        /// <summary>
        /// 订单明细优惠券折扣
        /// </summary>
        public decimal CouponDiscount { get; set; }
        /// <summary>
        /// 订单明细促销活动折扣
        /// </summary>
        public decimal PromotionDiscount { get; set; }
        /// <summary>
        /// 优惠券订单折扣
        /// </summary>
        public decimal CouponOrderDiscount { get; set; }
        /// <summary>
        /// 促销活动订单折扣
        /// </summary>
        public decimal PromotionOrderDiscount { get; set; }
        /// <summary>
        /// 会员折扣
        /// </summary>
        public decimal LoyaltyDiscount { get; set; }

        /// <summary>
        /// 单件折扣合计
        /// </summary>
        public decimal ItemDiscount { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// 操作员Id
        /// </summary>
        public string OperatorId { get; set; }

        /// <summary>
        /// 操作员名
        /// </summary>
        public string OperatorName { get; set; }

        /// <summary>
        /// 订单折扣
        /// </summary>
        public decimal OrderDiscount { get; set; }


        /// <summary>
        /// 订单所属产品类型 SALEORDER = 0; RESTAURANTORDER = 1; ONLINEORDER = 2；ReserveOrderList = 4；
        /// </summary>
        public short OrderType { get; set; }

        /// <summary>
        /// 支付状态 0:未结算 1:已结算
        /// </summary>
        public sbyte PaymentStatus { get; set; }

        /// <summary>
        /// 工作站主键
        /// </summary>
        public string StationId { get; set; }

        /// <summary>
        /// 班次主键
        /// </summary>
        public string ShiftId { get; set; }
        /// <summary>
        /// 工作站名
        /// </summary>
        public string StationName { get; set; }

        /// <summary>
        /// 订单状态(SALEORDER  0:暂存 1进行中 2已结账 3已退款;RESTAURANTORDER  ;ONLINEORDER)
        /// </summary>
        public sbyte? Status { get; set; }

        /// <summary>
        /// Nullable, so null (never set) is a separate state from 0. Readers must handle null
        /// before treating this as a flag.
        /// </summary>
        public sbyte? ShowSavedTotal { get; set; }

        /// <summary>
        /// 所有商品的总价
        /// </summary>
        public decimal Subtotal { get; set; }

        /// <summary>
        /// 税款
        /// </summary>
        public decimal Tax { get; set; }

        /// <summary>
        /// 税收CDP
        /// </summary>
        public decimal TaxCdp { get; set; }

        /// <summary>
        /// 小费
        /// </summary>
        public decimal Tips { get; set; }

        /// <summary>
        /// 订单接单号，查询显示用
        /// </summary>
        public uint TicketNum { get; set; }

        /// <summary>
        /// 兑换差额
        /// </summary>
        public decimal ExchangeTax { get; set; }

        /// <summary>
        /// 兑换差额金额
        /// </summary>
        public decimal ExchangeTotal { get; set; }

        /// <summary>
        /// 兑换差额
        /// </summary>
        public decimal ExchangeEbtTax { get; set; }

        /// <summary>
        /// 兑换差额金额
        /// </summary>
        public decimal ExchangeEbtTotal { get; set; }

        /// <summary>
        /// 订单总额
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// 已经支付的金额
        /// </summary>
        public decimal TotalPaid { get; set; }

        /// <summary>
        /// 待支付金额
        /// </summary>
        public decimal AmountDue { get; set; }

        /// <summary>
        /// 支付时产生的CDP减免总额
        /// </summary>
        public decimal TotalCDP { get; set; }

        /// <summary>
        /// 食品券总计金额
        /// </summary>
        public decimal EbtTotal { get; set; }

        /// <summary>
        /// 食品券税款总额
        /// </summary>
        public decimal EbtTaxTotal { get; set; }

        /// <summary>
        /// 食品券商品总额
        /// </summary>
        public decimal EbtItemTotal { get; set; }

        /// <summary>
        /// 食品券折扣
        /// </summary>
        public decimal EbtDiscount { get; set; }

        /// <summary>
        /// 食品券已付金额
        /// </summary>
        public decimal EbtPaid { get; set; }
        /// <summary>
        /// 手续费
        /// </summary>
        public decimal AdjustFee { get; set; }

        /// <summary>
        /// 手续费cdp比例
        /// </summary>
        public decimal AdjustFeeCdpRate { get; set; }

        /// <summary>
        /// Computed on every read as ItemDiscount + OrderDiscount + LoyaltyDiscount. It has no
        /// setter or backing field, so it cannot be assigned, and any value read back in from
        /// serialized data cannot populate it; it always follows the three parts. CouponDiscount,
        /// PromotionDiscount, CouponOrderDiscount, PromotionOrderDiscount and EbtDiscount are not
        /// added here, so any of those that count toward the order's total discount must already be
        /// folded into the three parts. Example: 1.50 + 2.00 + 0.25 gives 3.75. Decimal addition
        /// keeps cents exact, and a sum past decimal's range throws OverflowException instead of
        /// wrapping.
        /// </summary>
        public decimal Discount => ItemDiscount + OrderDiscount + LoyaltyDiscount;


        /// <summary>
        /// A plain int, so it holds whole units only, and nothing here keeps it in step with the
        /// number or quantities of Items.
        /// </summary>
        public int ItemQuantity { get; set; }

        /// <summary>
        /// Nullable flag: null means the value was never filled in, which is not the same as 0.
        /// Check for null before comparing.
        /// </summary>
        public sbyte? HasRefund { get; set; }

        /// <summary>
        /// Same nullable convention as HasRefund: null is not 0.
        /// </summary>
        public sbyte? HasExchange { get; set; }

        /// <summary>
        /// Decimal rate with no range check here; a zero or negative value is stored as given.
        /// </summary>
        public decimal SalesPointRate { get; set; }

        /// <summary>
        /// Stored as given. Nothing here recomputes it from SalesPointRate or the order totals.
        /// </summary>
        public decimal PointBalance { get; set; }

        /// <summary>
        /// 是否Loyalty免税
        /// </summary>
        public sbyte IsLoyaltyTaxFree { get; set; }

        /// <summary>
        /// 是否免税交易订单
        /// </summary>
        public sbyte IsTaxFree { get; set; }


        /// <summary>
        /// 操作员
        /// </summary>
        public Users Operator { get; set; }

        /// <summary>
        /// 站点
        /// </summary>
        public SettingStations Station { get; set; }

        /// <summary>
        /// 对应的不同商品
        /// </summary>
        public List<OrderItemModel> Items { get; set; }

        /// <summary>
        /// 兑换的现有商品
        /// </summary>
        public List<OrderItemModel> ExchangeItems { get; set; }

        /// <summary>
        /// 兑换的商品
        /// </summary>
        public List<OrderExchangeItems> OrderExchangeItems { get; set; }

        /// <summary>
        /// 对应退款的商品
        /// </summary>
        public List<OrderItemRefundSummary> RefundSummary { get; set; }

        /// <summary>
        /// Per-item refund rows, kept apart from RefundSummary. The two lists are filled separately
        /// and either may be null.
        /// </summary>
        public List<OrderItemRefunds> RefundItems { get; set; }

        /// <summary>
        /// BottleReturn带返利
        /// </summary>
        public List<OrderBottleReturn> BottleReturns { get; set; }

        /// <summary>
        /// 对应的出票机的数据
        /// </summary>
        public List<OrderLotteryModel> Lotteries { get; set; }

        /// <summary>
        /// 付款时发生的giftcard交易号
        /// </summary>
        public List<GiftCardTransactions> GiftCards { get; set; }

        /// <summary>
        /// 交易记录
        /// </summary>
        public List<Transactions> Transactions { get; set; }

        /// <summary>
        /// 统计时统计bulk交易
        /// </summary>
        public List<Transactions> TransactionPayBulk { get; set; }
        /// <summary>
        /// 优惠券
        /// </summary>
        public List<CouponLists> Coupons { get; set; }

        /// <summary>
        /// 促销活动
        /// </summary>
        public List<PromotionLists> Promotions { get; set; }

        /// <summary>
        /// 订单关联的会员信息
        /// </summary>
        public LoyaltyCustomers Customer { get; set; }

        /// <summary>
        /// 订单税分组
        /// </summary>
        public Dictionary<string, decimal> TaxGroup { get; set; }

        /// <summary>
        /// 订单创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 订单修改时间
        /// </summary>
        public DateTime UpdatedAt { get; set; }
    }
}
