/*
 * Maps user_payrolls, one pay line per user per batch, holding hours, an optional rate and total,
 * and a detail text. The User navigation is resolved by FreeSql from the UserId column, so the
 * user row can be loaded together with the pay line and then serialized with it.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 员工工资表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "user_payrolls")]
    public class UserPayrolls
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "varchar(45)"), Snowflake] public string Id { get; set; }

        /// <summary>
        /// BatchId is a plain varchar column with no Navigate attribute, so the batch row is not
        /// loaded through this entity.
        /// </summary>
        [JsonProperty]
        [Column(Name = "batch_id", DbType = "varchar(45)")] public string BatchId { get; set; }

        [JsonProperty]
        [Column(Name = "hours")] public decimal Hours { get; set; }

        /// <summary>
        /// SalaryRate and Total are nullable while Hours is not, so a row can record hours before
        /// any rate or total is set.
        /// </summary>
        [JsonProperty]
        [Column(Name = "salary_rate")] public decimal? SalaryRate { get; set; }

        [JsonProperty]
        [Column(Name = "total")] public decimal? Total { get; set; }

        [JsonProperty]
        [Column(Name = "user_id", DbType = "varchar(45)")] public string UserId { get; set; }

        [JsonProperty]
        [Column(Name = "detail", DbType = "text")] public string Detail { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", ServerTime = DateTimeKind.Local, CanUpdate = false, DbType = "timestamp")] public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", ServerTime = DateTimeKind.Local, CanUpdate = true, DbType = "timestamp")] public DateTime UpdatedAt { get; set; }

        [JsonProperty]
        [Navigate("UserId")]
        public Users User { get; set; }
    }
}
