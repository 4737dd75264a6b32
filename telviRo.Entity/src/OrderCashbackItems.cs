/*
 * Holds one detail line of order_cashback_items. It has no order, list or timestamp column, so
 * nothing in this class links a line to a parent record.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
    /// <summary>
    /// 净额 使用返点时的明细信息
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_cashback_items")]
    [System.Serializable]
    public class OrderCashbackItems
    {
        /// <summary>
        /// String primary key in varchar(45), marked Snowflake.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// Free text of up to 45 characters, not a number.
        /// </summary>
        [JsonProperty]
        [Column(Name = "size", DbType = "varchar(45)")]
        public string Size { get; set; }

        /// <summary>
        /// Nullable decimal with no DbType, as is Value below, so its column type comes from
        /// FreeSql's default decimal mapping.
        /// </summary>
        [JsonProperty]
        [Column(Name = "rate")]
        public decimal? Rate { get; set; }

        /// <summary>
        /// 支付类型
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; }

        /// <summary>
        /// 数额
        /// </summary>
        [JsonProperty]
        [Column(Name = "value")]
        public decimal? Value { get; set; }

    }
}
