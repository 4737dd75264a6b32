using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 优惠券(等E条件
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "coupon_conditions")]
    public partial class CouponConditions
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 特式
        /// 另外链接机器内存，下拉类型选择条件
        /// </summary>
        [JsonProperty]
        [Column(Name = "condition", DbType = "text")]
        public string Condition { get; set; }

        /// <summary>
        /// 优惠券ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "coupon_id", DbType = "varchar(45)")]
        public string CouponId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

    }
}
