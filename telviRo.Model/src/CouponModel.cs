/*
 * Serializable coupon record carrying its code, validity window, type flags and rule details, for
 * a given operator and station.
 */
using System;

namespace telviRo.Model
{
    [Serializable]
    public class CouponModel
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public sbyte Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public string Type { get; set; }
        public sbyte ExtraType { get; set; }
        /// <summary>
        /// Uses the same RuleDetail type that PromotionModel uses.
        /// </summary>
        public RuleDetail RuleDetail { get; set; }
        public int OperatorId { get; set; }
        public int StationId { get; set; }
        /// <summary>
        /// Declared dynamic, so member access binds at run time and a missing member fails only
        /// when it is read.
        /// </summary>
        public dynamic Period { get; set; }
    }
}
