/*
 * Promotion record plus the rule types it shares with CouponModel. RuleDetail nests Rules, which
 * holds the type, buy/get counts and value, together with Min and Limit thresholds.
 */
using System;

namespace telviRo.Model
{
    /// <summary>
    /// Same shape as CouponModel without Code, and not marked Serializable.
    /// </summary>
    public class PromotionModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public sbyte Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public string Type { get; set; }
        public sbyte ExtraType { get; set; }
        public RuleDetail RuleDetail { get; set; }
        public int OperatorId { get; set; }
        public int StationId { get; set; }
        public dynamic Period { get; set; }
    }

    /// <summary>
    /// Status switches the cap on or off, and Value holds the cap amount.
    /// </summary>
    public class Limit
    {
        public bool Status { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Same flag-plus-value shape as Limit, used for a minimum threshold.
    /// </summary>
    public class Min
    {
        public bool Status { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// IsTaxFree is an sbyte flag, matching the sbyte flags used on order items.
    /// </summary>
    public class RuleDetail
    {
        public Rules Rules { get; set; }
        public Min Min { get; set; }
        public Limit Limit { get; set; }
        public sbyte IsTaxFree { get; set; }
    }

    /// <summary>
    /// Buy and Get are ints, while Value is decimal.
    /// </summary>
    public class Rules
    {
        public int Type { get; set; }
        public int Buy { get; set; }
        public int Get { get; set; }
        public decimal Value { get; set; }
    }
}
