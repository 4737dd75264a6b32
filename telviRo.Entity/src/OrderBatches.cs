/*
 * Archives orders per batch: each row holds totals for amount, tips, refunds and cdp, along with
 * the operator, station, terminal and a transaction count. CreatedAt is written once with the
 * database server's local time and never updated, while UpdatedAt also takes server time. Terminal
 * and Operator resolve the owning terminal and user from the stored ids.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity {
    /// <summary>
    /// 订单以班次为单位进行归档
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_batches")]
    public class OrderBatches {

        /// <summary>
        /// A string primary key of up to 45 characters, marked [Snowflake].
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// 小费
        /// </summary>
        [JsonProperty]
        [Column(Name = "tips")]
        public decimal Tips { get; set; }

        /// <summary>
        /// 退款
        /// </summary>
        [JsonProperty]
        [Column(Name = "refund")]
        public decimal Refund { get; set; }

        /// <summary>
        /// Stored in the cdp column with FreeSql's default decimal mapping, since no DbType is
        /// given.
        /// </summary>
        [JsonProperty]
        [Column(Name = "cdp")]
        public decimal CDP { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        /// <summary>
        /// 站点 id
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        /// <summary>
        /// 终端
        /// </summary>
        [JsonProperty]
        [Column(Name = "terminal_id", DbType = "varchar(45)")]
        public string TerminalId { get; set; }

        /// <summary>
        /// 交易次数
        /// </summary>
        [JsonProperty]
        [Column(Name = "transaction", DbType = "int")]
        public int? Transaction { get; set; }

        /// <summary>
        /// 创建时间(签退)
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", CanUpdate = false, DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 修改时间(解除挂起)
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Not stored, so FreeSql leaves it at 0 on reads and any value comes from code or JSON
        /// rather than from the table.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public decimal AmountWithoutCdp { get; set; }


        /// <summary>
        /// Many-to-one: TerminalId is matched against the primary key of DeviceTerminals.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(TerminalId))]
        public DeviceTerminals Terminal { get; set; }

        /// <summary>
        /// Many-to-one: OperatorId is matched against the primary key of Users.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(OrderBatches.OperatorId))]
        public Users Operator { get; set; }

    }
}
