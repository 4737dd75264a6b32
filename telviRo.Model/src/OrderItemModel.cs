using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    [System.Serializable]
    public class OrderItemModel
    {

        /// <summary>
        /// Flags are sbyte rather than bool. The nullable ones (IsCheckId, IsDiscountable,
        /// IsTaxFree) use null as a third state, distinct from 0. Example for Quantity:
        /// TotalQuantity 24 with a unit value of 6 gives Quantity 4. Because Quantity is an int, a
        /// fractional result cannot be held.
        /// </summary>
        public OrderItemModel()
        {
        }
        /// <summary>
        /// 物品的唯一Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 商品Key值
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 使用兑换时的itemid
        /// </summary>
        public string ExchangeItemId { get; set; }
        /// <summary>
        /// This is a short, but RefundItem.ItemType is an sbyte, so values outside -128..127 do not
        /// fit there.
        /// </summary>
        public short ItemType { get; set; }
        /// <summary>
        /// 订单中的唯一Id
        /// </summary>
        public string OrderId { get; set; }

        public string Name { get; set; }
        public string Notes { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// Nullable, unlike Price: a missing cost stays null instead of becoming 0.
        /// </summary>
        public decimal? SkuCost { get; set; }
        /// <summary>
        /// Weight is a bare number; read it together with WeightUnit.
        /// </summary>
        public decimal Weight { get; set; }
        public string WeightUnit { get; set; }
        /// <summary>
        /// This single Tax value and the Taxes list are separate. This type does not keep them
        /// consistent.
        /// </summary>
        public decimal Tax { get; set; }
        /// <summary>
        /// 数量=TotalQuantity/UnitValue
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// 规格Id
        /// </summary>
        public string UnitId { get; set; }

        /// <summary>
        /// 商品总数
        /// </summary>
        public int TotalQuantity { get; set; }

        /// <summary>
        /// Item CDP
        /// </summary>
        public decimal ItemCdp { get; set; }

        /// <summary>
        /// Item Display Price
        /// </summary>
        public decimal ItemRawCdp { get; set; }

        /// <summary>
        /// 商品总和
        /// </summary>
        public decimal Total { get; set; }

        //折扣 String，如 78.9折  折扣字符串只在UI展示.
        public string DiscountValue { get; set; }
        //折扣 实际折扣
        public decimal Discount { get; set; }

        /// <summary>
        /// 是否绑定了优惠券
        /// </summary>
        public bool CouponBinded { get; set; }

        /// <summary>
        /// 剩余可绑定优惠券的此商品数量
        /// </summary>
        public int CouponDiscountableItemLeft { get; set; }

        /// <summary>
        /// 使用优惠券折扣的金额
        /// </summary>
        public decimal CouponDiscount { get; set; }

        /// <summary>
        /// 是否绑定了促销活动
        /// </summary>
        public bool PromotionBinded { get; set; }

        /// <summary>
        /// 是否绑定了Buy and Get促销活动
        /// </summary>
        public bool PromotionBuyAndGetBinded { get; set; }

        /// <summary>
        /// 剩余可绑定促销活动的商品数量
        /// </summary>
        public int PromotionDiscountableItemLeft { get; set; }

        /// <summary>
        /// 使用Promotion折扣的金额
        /// </summary>
        public decimal PromotionDiscount { get; set; }

        /// <summary>
        /// Loyalty促销优惠金额
        /// </summary>
        public decimal LoyaltyPromotionDiscount { get; set; }

        /// <summary>
        /// 绑定的优惠券订单折扣金额
        /// </summary>
        public decimal CouponOrderDiscount { get; set; }

        /// <summary>
        /// 使用优惠券订单折扣溢出金额
        /// </summary>
        public decimal OverflowAmount { get; set; }

        /// <summary>
        /// 绑定的促销活动订单折扣金额
        /// </summary>
        public decimal PromotionOrderDiscount { get; set; }


        /// <summary>
        /// 部门Id
        /// </summary>
        public string DepartmentId { get; set; }

        /// <summary>
        /// 分类ID
        /// </summary>
        public string CategoryId { get; set; }

        public string BrandId { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// 商品缩写
        /// </summary>
        public string Abbreviation { get; set; }

        /// <summary>
        /// 留底价
        /// </summary>
        public decimal BottleDeposit { get; set; }

        /// <summary>
        /// 留底价名称
        /// </summary>
        public string BottleDepositName { get; set; }

        /// <summary>
        /// 留底结算收取的费用
        /// </summary>
        public decimal BottleDepositAmount { get; set; }

        /// <summary>
        /// 是否需要年龄验证 0:不要 1:要
        /// </summary>
        public sbyte? IsCheckId { get; set; }

        /// <summary>
        /// 是否叫等问题的Item 0:是 1:不是
        /// </summary>
        public sbyte? IsDiscountable { get; set; }

        /// <summary>
        /// 是否允许用食物券 0:不允许 1:允许
        /// </summary>
        public sbyte IsEbt { get; set; }

        public string RedisKey { get; set; }

        /// <summary>
        /// 是否为免税商品
        /// </summary>
        public sbyte? IsTaxFree { get; set; }

        /// <summary>
        /// 是否为有返利
        /// </summary>
        public sbyte IsDeposit { get; set; }


        /// <summary>
        /// 针对LoyaltyTaxFree的小计
        /// </summary>
        public sbyte IsLoyaltyTaxFree { get; set; }

        /// <summary>
        /// 物品的skuid
        /// </summary>
        public string SkuId { get; set; }

        /// <summary>
        /// SKU编码
        /// </summary>
        public string SkuCode { get; set; }

        /// <summary>
        /// Barcode，SkuCode, Size, Abbreviation
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 规格大小
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 库存管理开关 1打开/0关闭
        /// </summary>
        public sbyte IsStock { get; set; }

        /// <summary>
        /// 库存
        /// </summary>
        public int Stock { get; set; }


        /// <summary>
        /// 是否开启无货下单 1开启/0关闭
        /// </summary>
        public sbyte IsStockOut { get; set; }

        /// <summary>
        /// 状态 1输出/0不显示
        /// </summary>
        public sbyte Status { get; set; }

        /// <summary>
        /// 是否为ebt已付
        /// </summary>
        public bool? IsEbtPaid { get; set; }

        /// <summary>
        /// 退款商品数量
        /// </summary>
        public int RefundQuantity { get; set; }

        /// <summary>
        /// 已经退款商品数量
        /// </summary>
        public int RefundedQuantity { get; set; }

        /// <summary>
        /// 已经兑换商品数量
        /// </summary>
        public int ExchangedQuantity { get; set; }

        /// <summary>
        /// 自动退款金额
        /// </summary>
        public decimal RefundAmount { get; set; }

        /// <summary>
        /// 是否为全部退状态下的退款商品
        /// </summary>
        public sbyte IsFullRefund { get; set; }

        /// <summary>
        /// 是否启用ebt
        /// </summary>
        public sbyte IsCustomEbt { get; set; }

        /// <summary>
        /// 是否启用Barcode
        /// </summary>
        public sbyte IsUpdateBarcode { get; set; }

        /// <summary>
        /// 兑换的新的商品  true为新添加商品；false为旧
        /// </summary>
        public bool IsNotNewExchange { get; set; }


        /// <summary>
        /// This list is separate from the single Unit property below. Nothing here keeps the two in
        /// sync.
        /// </summary>
        public List<MenuItemUnit> Units { get; set; }

        /// <summary>
        /// 物品对应的语言
        /// </summary>
        public List<MenuLanguage> Languages { get; set; }

        /// <summary>
        /// 可使用的Coupon数据
        /// </summary>
        public List<CouponLists> Coupon { get; set; }

        /// <summary>
        /// 可使用的Promotion数据
        /// </summary>
        public List<PromotionLists> Promotion { get; set; }

        /// <summary>
        /// Loyalty promotions, kept apart from Promotion and PromotionLists.
        /// </summary>
        public List<LoyaltyPromotions> LoyaltyPromotionLists { get; set; }

        /// <summary>
        /// 商品关联的SKU
        /// </summary>
        public MenuItemSku ItemSku { get; set; }

        /// <summary>
        /// 物品对应税信息
        /// </summary>
        public List<OrderItemTax> Taxes { get; set; }

        /// <summary>
        /// 绑定的打印机
        /// </summary>

        public List<MenuItemToPrinters> Printers { get; set; }

        /// <summary>
        /// 使用Discount折扣的详细信息
        /// </summary>
        public OrderItemDiscountModel DiscountDetail { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public MenuItemUnit Unit { get; set; }

        /// <summary>
        /// Coupons and Coupon are separate lists of the same type. This type keeps no link between
        /// them, so update the one the consumer reads.
        /// </summary>
        public List<CouponLists> Coupons { get; set; }

        /// <summary>
        /// Separate from Promotion, which has the same element type. Filling one does not fill the
        /// other.
        /// </summary>
        public List<PromotionLists> PromotionLists { get; set; }
    }
}
