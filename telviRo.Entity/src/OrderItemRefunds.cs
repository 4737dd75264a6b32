/*
 * Maps order_item_refunds, one refunded item line. Lines are grouped under an
 * OrderItemRefundSummary through SummaryId, which the summary's RefundItems navigation reads.
 * IsStock is serialized to JSON but ignored by FreeSql, so it never reaches the table and is null
 * after a row is read from the database. The RefundNote and Unit navigations are both keyed on
 * this row's own Id.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 订单商品退货详情记录表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_item_refunds")]
    [System.Serializable]
    public class OrderItemRefunds
    {
        /// <summary>
        /// String key in varchar(45), marked Snowflake. RefundNote and Unit are both loaded through
        /// it.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(245)")]
        public string Name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        [JsonProperty]
        [Column(Name = "size", DbType = "varchar(45)")]
        public string Size { get; set; }

        /// <summary>
        /// 部门id
        /// </summary>
        [JsonProperty]
        [Column(Name = "department_id", DbType = "varchar(45)")]
        public string DepartmentId { get; set; }

        /// <summary>
        /// Category id stored as varchar(45), like DepartmentId.
        /// </summary>
        [JsonProperty]
        [Column(Name = "category_id", DbType = "varchar(45)")]
        public string CategoryId { get; set; }

        /// <summary>
        /// 商品id
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }

        /// <summary>
        /// sku码
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_id", DbType = "varchar(45)")]
        public string SkuId { get; set; }

        /// <summary>
        /// 商品类型  0：正常 1：瓶费退货 2：返回瓶费
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_type", DbType = "tinyint")]
        public sbyte ItemType { get; set; }

        /// <summary>
        /// 是否退回库存
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_restock", DbType = "tinyint")]
        public sbyte IsRestock { get; set; }

        /// <summary>
        /// 是否全额退款
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_full_refund", DbType = "tinyint")]
        public sbyte IsFullRefund { get; set; }

        /// <summary>
        /// 订单id
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        /// <summary>
        /// 交易id
        /// </summary>
        [JsonProperty]
        [Column(Name = "ref_id", DbType = "varchar(45)")]
        public string RefId { get; set; }

        /// <summary>
        /// Must equal an OrderItemRefundSummary Id for this line to appear in that summary's
        /// RefundItems list.
        /// </summary>
        [JsonProperty]
        [Column(Name = "summary_id", DbType = "varchar(45)")]
        public string SummaryId { get; set; }

        /// <summary>
        /// Limited to 45 characters, while the summary's Notes column sets no length.
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(45)")]
        public string Notes { get; set; }

        /// <summary>
        /// Non-null decimal on FreeSql's default mapping, so a value that is never set is 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Non-null decimal. The class keeps no rule tying it to Price multiplied by Quantity.
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Server local time on insert, and excluded from updates.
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

        // 是否重新盘点
        [JsonProperty]
        [Column(IsIgnore = true)]
        public sbyte? IsStock { get; set; }

        /// <summary>
        /// Navigate("Id") joins this row's own Id to the key of SettingRefundNotes, not a separate
        /// foreign-key column. It is null unless the query loads it.
        /// </summary>
        [JsonProperty]
        [Navigate("Id")]
        public SettingRefundNotes RefundNote { get; set; }

        /// <summary>
        /// Loaded into MenuItemUnit the same way as RefundNote, through this row's Id. It is null
        /// unless the query includes it.
        /// </summary>
        [JsonProperty]
        [Navigate("Id")]
        public MenuItemUnit Unit { get; set; }
    }
}
