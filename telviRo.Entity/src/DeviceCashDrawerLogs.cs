using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 设备钱箱日志表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "device_cash_drawer_logs")]
    public partial class DeviceCashDrawerLogs
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 对应设备
        /// </summary>
        [JsonProperty]
        [Column(Name = "stataion", DbType = "varchar(45)")]
        public string Stataion { get; set; }

        /// <summary>
        /// 交易ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "transaction_id", DbType = "varchar(45)")]
        public string TransactionId { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [JsonProperty]
        [Column(Name = "user_id", DbType = "varchar(45)")]
        public string UserId { get; set; }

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
    }
}
