/*
 * Maps order_item_refund_summary, the header of a refund whose item lines live in
 * OrderItemRefunds. The RefundItems navigation gathers each OrderItemRefunds row whose SummaryId
 * equals this Id, so a line must carry the summary's Id to appear there. Operator joins OperatorId
 * to Users.Id. Both navigations stay null unless the query loads them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// 用户退款
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_item_refund_summary")]
    [System.Serializable]
    public class OrderItemRefundSummary
    {
        /// <summary>
        /// String key that OrderItemRefunds.SummaryId points back to.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 退款总额（不包含adjustFee）
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Nullable and kept apart from Amount, whose note says Amount excludes this fee. Adding
        /// the two needs null handled, because decimal plus a null decimal? gives null: for
        /// example, 10m + null is null, not 10.
        /// </summary>
        [JsonProperty]
        [Column(Name = "adjust_fee")]
        public decimal? AdjustFee { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        /// <summary>
        /// Varchar(45) order reference. This class has no navigation for it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }

        /// <summary>
        /// Station id as a varchar(45) string.
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        /// <summary>
        /// Shift id as a varchar(45) string.
        /// </summary>
        [JsonProperty]
        [Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }

        /// <summary>
        /// Nullable count, unlike the non-null Quantity on each OrderItemRefunds line.
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int? Quantity { get; set; }

        /// <summary>
        /// 退款类型  0：商品退货 1：净额退货 2：净额转账退货
        /// </summary>
        [JsonProperty]
        [Column(Name = "refund_type", DbType = "int")]
        public sbyte? RefundType { get; set; }

        /// <summary>
        /// 是否全额退款
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_full_refund", DbType = "tinyint")]
        public sbyte IsFullRefund { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Server local time on insert. CanUpdate = false means updates never change it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Nullable and updatable.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// 退货
        /// </summary>
        [JsonProperty]
        [Navigate("SummaryId")]
        public List<OrderItemRefunds> RefundItems { get; set; }

        /// <summary>
        /// TempPrimary = "Id" makes FreeSql join OperatorId to Users.Id explicitly.
        /// </summary>
        [JsonProperty]
        [Navigate("OperatorId", TempPrimary = "Id")]
        public Users Operator { get; set; }
    }
}
