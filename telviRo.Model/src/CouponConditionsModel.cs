/*
 * Serializable bag that holds a coupon's rule settings together with running totals taken from an
 * order. The rule fields, such as ValueType, Requirements and CustomerBuy/CustomerGet, are plain
 * numbers or strings whose meanings are not defined here. The nullable ones may be absent.
 */
using System;
using System.Collections.Generic;

namespace telviRo.Model
{
    [System.Serializable]
    public class CouponConditionsModel
    {
        public uint? CouponId { get; set; }
        public int ValueType { get; set; }
        public string Value { get; set; }
        public int? Requirements { get; set; }
        public int? LimitTimesPerOrder { get; set; }
        public int? CustomerBuy { get; set; }
        public int? CustomerGet { get; set; }
        public string RequirementsValue { get; set; }
        public int? HasItems { get; set; }
        public int CouponType { get; set; }
        public bool IsApplyAllItems { get; set; }
        public decimal? CouponDiscount { get; set; }
        public bool AllowExtension { get; set; }
        public bool ExcludeCurrentItem { get; set; }

        /// <summary>
        /// From here down the fields are order-side figures rather than coupon settings.
        /// CurrentTotalQuantity is decimal, while CurrentCouponItemTotalQuantity below is int.
        /// </summary>
        public decimal OrderSubtotal { get; set; }
        public decimal CurrentTotalAmount { get; set; }
        public decimal CurrentTotalQuantity { get; set; }

        public decimal CurrentCouponItemTotalAmount { get; set; }
        public int CurrentCouponItemTotalQuantity { get; set; }

        public int ValidQuantity { get; set; }
        public int UsedQuantity { get; set; }

        /// <summary>
        /// Order lines gathered for the coupon, reusing OrderItemModel; null until assigned.
        /// </summary>
        public List<OrderItemModel> CollectedItems { get; set; }
    }
}
