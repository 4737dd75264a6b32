using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 优惠类型表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "coupon_types")]
    public partial class CouponTypes
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }
    }
}
