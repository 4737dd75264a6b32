using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using telviRo.Entity;

namespace telviRo.Entity
{
    /// <summary>
    /// 白班交易表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "board_shift_transactions")]
    public partial class BoardShiftTansactions
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 班次ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }

        /// <summary>
        /// 额
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// 附注
        /// </summary>
        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        [JsonProperty]
        [Column(Name = "user_id", DbType = "varchar(45)")]
        public string UserId { get; set; }

        /// <summary>
        /// 支出去落
        /// </summary>
        [JsonProperty]
        [Column(Name = "payto", DbType = "varchar(245)")]
        public string Payto { get; set; }

        /// <summary>
        /// 站物ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 类型
        /// 1.支出，2.存入
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; }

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

        #region not db method
        /// <summary>
        /// 操作员
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public string OperatorName { get; set; }
        #endregion

        #region navigate
        /// <summary>
        /// 用户 
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(UserId))]
        public Users User { get; set; }
        #endregion
    }
}
