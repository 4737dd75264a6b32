using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 白板考勤表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "board_timesheets")]
    public partial class BoardTimesheets
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 操作员昵称
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_name", DbType = "varchar(45)")]
        public string OperatorName { get; set; }

        /// <summary>
        /// 上班刷卡时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "clock_in", DbType = "timestamp")]
        public DateTime ClockIn { get; set; }

        /// <summary>
        /// 下班刷卡时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "clock_out", DbType = "timestamp")]
        public DateTime? ClockOut { get; set; }

        /// <summary>
        /// 操作人ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "user_id", DbType = "varchar(45)")]
        public string UserId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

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

        #region not db column

        /// <summary>
        /// 班次时间
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public string TotalHours { get; set; }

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
