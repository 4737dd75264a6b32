/*
 * Maps one row of order_bottle_return to a class that FreeSql reads and writes and Newtonsoft.Json
 * serializes. Serialization is opt-in, so only members marked [JsonProperty] reach JSON. Every
 * member here carries that mark, so the Operator navigation is serialized as well, and it is null
 * unless the query loaded it. Amount and Price use decimal(16,6). Both timestamps come from the
 * database server's local time, and created_at is left out of updates.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 瓶子出售退回
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_bottle_return")]
    public class OrderBottleReturn
    {
        /// <summary>
        /// String primary key in varchar(45), marked with the Snowflake attribute. Because the
        /// column is text, ids compare and sort as strings, not as numbers.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 退款金额
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount", DbType = "decimal(16,6)")]
        public decimal Amount { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(245)")]
        public string Name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 工站id
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        /// <summary>
        /// Six decimal places with at most ten digits before the point (16 - 6). Nothing in the
        /// class ties this value to Amount or Quantity.
        /// </summary>
        [JsonProperty]
        [Column(Name = "price", DbType = "decimal(16,6)")]
        public decimal Price { get; set; }

        /// <summary>
        /// Signed int column. The class accepts zero or negative counts without complaint.
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        /// <summary>
        /// 班次id
        /// </summary>
        [JsonProperty]
        [Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }

        /// <summary>
        /// 交易id
        /// </summary>
        [JsonProperty]
        [Column(Name = "transaction_id", DbType = "varchar(45)")]
        public string TransactionId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }


        /// <summary>
        /// 操作人
        /// </summary>
        [JsonProperty]
        [Navigate("OperatorId")]
        public Users Operator { get; set; }
    }
}
