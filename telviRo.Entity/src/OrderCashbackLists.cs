/*
 * A FreeSql entity mapped to the order_cashback_lists table, holding a rebate total and a payment
 * total tagged with operator, shift and station ids. Because of the opt-in JSON setting, only
 * properties marked JsonProperty are serialized, and all of them here are marked.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 净额 补数
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_cashback_lists")]
    [System.Serializable]
    public class OrderCashbackLists
    {
        /// <summary>
        /// The primary key is a string of up to 45 characters rather than a number.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 返点总额
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal? Amount { get; set; }

        /// <summary>
        /// 支付总额
        /// </summary>
        [JsonProperty]
        [Column(Name = "charge")]
        public decimal? Charge { get; set; }

        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        [JsonProperty]
        [Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        /// <summary>
        /// ServerTime has FreeSql fill this value with local server time, and CanUpdate false keeps
        /// it out of updates so it stays the insert time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Unlike CreatedAt, this can be rewritten on update and may be null.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
