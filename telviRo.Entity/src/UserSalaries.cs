/*
 * Maps user_salaries with one titled rate entry per row, and several rows may share a UserId.
 * Users gathers them through its Salaries list, which navigates on this UserId.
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
    [Table(Name = "user_salaries")]
    public class UserSalaries
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "varchar(45)"), Snowflake] public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "user_id", DbType = "varchar(45)")] public string UserId { get; set; }

        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")] public string Description { get; set; }

        /// <summary>
        /// Rate has no DbType, so its precision comes from FreeSql defaults.
        /// </summary>
        [JsonProperty]
        [Column(Name = "rate")] public decimal Rate { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(100)")] public string Title { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", ServerTime = DateTimeKind.Local, CanUpdate = false, DbType = "timestamp")] public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", ServerTime = DateTimeKind.Local, CanUpdate = true, DbType = "timestamp")] public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Navigate("UserId") makes FreeSql resolve this Users instance from the UserId column
        /// above, and the JSON output includes the nested user when it is loaded.
        /// </summary>
        [JsonProperty]
        [Navigate("UserId")]
        public Users User { get; set; }
    }
}
