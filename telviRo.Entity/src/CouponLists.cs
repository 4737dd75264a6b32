/*
 * Maps a coupon_lists row: a redeemable coupon with its code, title, validity window, issued and
 * used counts and rule text, plus the list of items it applies to. Only JsonProperty members are
 * serialized. Unlike the shift and device tables, CreatedAt and UpdatedAt are nullable and carry
 * no ServerTime or CanUpdate settings. FreeSql therefore does not stamp them, and they hold
 * whatever value the caller assigns. Type and Period are stored as strings, although their
 * comments describe numbered codes.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// 优惠券表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "coupon_lists")]
    public partial class CouponLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 兑换券码
        /// </summary>
        [JsonProperty]
        [Column(Name = "code", DbType = "varchar(45)")]
        public string Code { get; set; }

        /// <summary>
        /// coupon_type.id
        /// </summary>
        [JsonProperty]
        [Column(Name = "coupon_id", DbType = "int")]
        public string CouponId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 到期日
        /// </summary>
        [JsonProperty]
        [Column(Name = "expired_date", DbType = "datetime")]
        public DateTime? ExpiredDate { get; set; }

        /// <summary>
        /// 0.邮件兑换券，1.电子兑换券，2.rewards club优惠券，3.drink co-pon
        /// </summary>
        [JsonProperty]
        [Column(Name = "extra_type", DbType = "tinyint")]
        public sbyte ExtraType { get; set; }

        /// <summary>
        /// 有效期
        /// 0.1天，1.7天，1-30天，2.-1周，3.1周，4.2周，5.3周，6.4周，7.-1个月，8.1个月，9.2个月，10.3个月，11.4个月，12.自己规定到期日
        /// </summary>
        [JsonProperty]
        [Column(Name = "period", DbType = "text")]
        public string Period { get; set; }

        /// <summary>
        /// 张数
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int? Quantity { get; set; }

        /// <summary>
        /// 详细说明（规则等）
        /// </summary>
        [JsonProperty]
        [Column(Name = "rule", DbType = "text")]
        public string RuleDetail { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "start_date", DbType = "datetime")]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 状态：0.disonable,1.enable.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 优惠券名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 0.打折,1.删掉x金额,2.免费赠送
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public string Type { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp")]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 以使用张数
        /// </summary>
        [JsonProperty]
        [Column(Name = "used", DbType = "int unsigned")]
        public uint? Used { get; set; }

        /// <summary>
        /// One-to-many: FreeSql reads the name given to Navigate as a property on CouponItems. This
        /// list therefore holds the CouponItems rows whose CouponId equals this coupon's Id, not
        /// this class's own CouponId property. It is loaded when a query includes it, for example
        /// through IncludeMany.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(CouponId))]
        public List<CouponItems> CouponItem { get; set; }
    }
}
