/*
 * Maps one tip setting row of setting_tips through FreeSql, with each property opted in to JSON
 * serialization.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    [Table(Name = "setting_tips")]
    public class SettingTips
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string? Id { get; set; }

        /// <summary>
        /// Tip name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }

        /// <summary>
        /// Sort and Status are non-nullable here, so a missing value is written as 0 rather than
        /// NULL.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// Rate has no DbType, so FreeSql picks the column type for decimal.
        /// </summary>
        [JsonProperty]
        [Column(Name = "rate")]
        public decimal Rate { get; set; }

        /// <summary>
        /// Set from the server clock on insert and kept out of updates by CanUpdate = false.
        /// Because it is non-nullable, an unset instance holds DateTime.MinValue.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

    }
}
