/*
 * Maps a router in system_routers. A router is a Key and Method pair naming one callable job
 * method, with a display name, a sort position and a status that can switch off the permission
 * check.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Routers(system_routers): one Key.Method a job offers
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_routers")]
    public class SystemRouters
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
        /// Key and Method together form the Key.Method router string a request carries, and each
        /// holds at most 100 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "key", DbType = "varchar(100)")]
        public string Key { get; set; }

        [JsonProperty]
        [Column(Name = "method", DbType = "varchar(100)")]
        public string Method { get; set; }

        /// <summary>
        /// -1: no permission check
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// Nullable ordering position, so a row may leave it unset.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        /// <summary>
        /// Written on insert only, because CanUpdate = false excludes it from updates.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
