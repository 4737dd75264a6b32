/*
 * Serializable grouping of a coupon id with category ids and per-item SKU selections, each item
 * held as a CouponCombineItemsModel.
 */
using System;
using System.Collections.Generic;

namespace telviRo.Model
{
    [Serializable]
    public class CouponCombineModel
    {
        public uint CouponId { get; set; }

        public List<string> Categories { get; set; }

        public List<CouponCombineItemsModel> Items { get; set; }
    }
}
