/*
 * Maps system_modules rows, each holding a display name, an icon, a path, an optional sort
 * position and a status, plus timestamps from database server time. Serialization is opt-in, and
 * every property is marked, so all eight appear in JSON output.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Modules(system_modules)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_modules")]
    public class SystemModules
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(100)")]
        public string Name { get; set; }

        /// <summary>
        /// Stored as text up to 245 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "icon", DbType = "varchar(245)")]
        public string Icon { get; set; }

        /// <summary>
        /// Also capped at 245 characters by the column type.
        /// </summary>
        [JsonProperty]
        [Column(Name = "path", DbType = "varchar(245)")]
        public string Path { get; set; }

        /// <summary>
        /// Nullable int, so a module may have no sort position.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        /// <summary>
        /// sbyte? matches the signed tinyint column, which holds -128 to 127 or null.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// CanUpdate = false means updates never change the creation time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
