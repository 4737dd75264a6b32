/*
 * Serializable containers for order-level and item-level discounts. DiscountOrderModel holds the
 * order setting string and a list of DiscountItemModel, and items are matched by their uint Id.
 */
using System.Collections.Generic;

namespace telviRo.Model
{
    /// <summary>
    /// 保存折扣的主model，里面保存了订单折扣和明细折扣信息
    /// </summary>
    [System.Serializable]
    public class OrderDiscountModel
    {
        /// <summary>
        /// Property names start lowercase, so serializers that keep member names emit discountOrder
        /// and discountItem as written.
        /// </summary>
        public DiscountOrderModel discountOrder { get; set; }
        public DiscountItemModel discountItem { get; set; }
    }

    /// <summary>
    /// 保存订单折扣的model，里面保存了明细折扣的MOdel
    /// </summary>
    [System.Serializable]
    public class DiscountOrderModel
    {
        /// <summary>
        /// 代表详细折扣里面的id，方便匹配
        /// </summary>
        public uint Id { get; set; }
        /// <summary>
        /// 折扣配置报错在menu.setting里面
        /// 类似于：orderDiscount:{}
        /// </summary>
        public string OrderDiscount { get; set; }
        /// <summary>
        /// 商品的List，存储的是详细的折扣和对应的订单
        /// </summary>
        public List<DiscountItemModel> Items { get; set; }
        /// <summary>
        /// 订单最后的折扣
        /// </summary>
        public decimal? Discount { get; set; }
        /// <summary>
        /// 订单折扣之后的值
        /// </summary>
        public decimal? Total { get; set; }
    }

    /// <summary>
    /// 保存详细折扣的model，保存明细的折扣信息
    /// </summary>
    [System.Serializable]
    public class DiscountItemModel
    {
        /// <summary>
        /// 代表详细折扣里面的id，方便匹配
        /// </summary>
        public uint Id { get; set; }
        /// <summary>
        /// Value is a string, while Discount and Total are nullable decimals, so null stands for
        /// not yet computed rather than zero.
        /// </summary>
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string Value { get; set; }
        public decimal? Discount { get; set; }
        /// <summary>
        /// Nullable, like DiscountOrderModel.Total.
        /// </summary>
        public decimal? Total { get; set; }
    }
}
