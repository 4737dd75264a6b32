/*
 * Serializable record of one discount applied to an order item: key, name, display value and
 * total.
 */
using System;

namespace telviRo.Model
{
    [System.Serializable]
    public class OrderItemDiscountModel
    {
        public string RedisKey { get; set; }
        public string Name { get; set; }
        public string DiscountValue { get; set; }
        public decimal Total { get; set; }
    }
}
