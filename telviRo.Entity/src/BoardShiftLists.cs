using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Entity
{
    /// <summary>
    /// 白板班次表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "board_shift_lists")]
    public partial class BoardShiftLists
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 现金收取
        /// </summary>
        [JsonProperty]
        [Column(Name = "cash_in")]
        public decimal CashIn { get; set; }

        /// <summary>
        /// 现金支出
        /// </summary>
        [JsonProperty]
        [Column(Name = "cash_out")]
        public decimal CashOut { get; set; }

        /// <summary>
        /// 站物ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "start_datetime", DbType = "datetime")]
        public DateTime? StartDatetime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "end_datetime", DbType = "datetime")]
        public DateTime? EndDatetime { get; set; }

        /// <summary>
        /// 操作员ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        /// <summary>
        ///  料理总数
        /// </summary>
        [JsonProperty]
        [Column(Name = "items_quantity", DbType = "int unsigned")]
        public uint ItemsQuantity { get; set; }

        /// <summary>
        /// 销售总额
        /// </summary>
        [JsonProperty]
        [Column(Name = "sales_total")]
        public decimal SalesTotal { get; set; }

        /// <summary>
        /// 专票总额
        /// </summary>
        [JsonProperty]
        [Column(Name = "audit_total")]
        public decimal AuditTotal { get; set; }

        /// <summary>
        /// 支出
        /// </summary>
        [JsonProperty]
        [Column(Name = "payout")]
        public decimal Payout { get; set; }

        /// <summary>
        /// 保险箱
        /// </summary>
        [JsonProperty]
        [Column(Name = "safe_drop")]
        public decimal SafeDrop { get; set; }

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
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

        #region not db column

        /// <summary>
        /// 营业额（计算）
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public decimal TotalSales { get; set; }

        /// <summary>
        /// 机器营业额（计算）
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public Hashtable TotalSaleByType { get; set; }

        /// <summary>
        /// 机器营业额（计算)
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public Dictionary<object, decimal> TotalSaleByTerminalType { get; set; }

        /// <summary>
        /// 工作站
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public SettingStations Station { get; set; }
        #endregion

        #region navigate
        /// <summary>
        /// 操作员
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(OperatorId))]
        public Users Operator { get; set; }


        /// <summary>
        /// 交易记录
        /// </summary>
        [JsonProperty]
        [Navigate("ShiftId")]
        public List<LotteryTransactions> LotteryTransaction { get; set; }
        #endregion
    }
}
