/*
 * Maps system_permission_routers, a link table with one row for each pairing of a permission and a
 * router. Both sides are stored as varchar(45) id strings, and the class declares no navigation
 * properties. All members are opted into JSON, and timestamps use database server time.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Routers of a permission(system_permission_routers)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_permission_routers")]
    public class SystemPermissionRouters
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Permission id
        /// </summary>
        [JsonProperty]
        [Column(Name = "router_id", DbType = "varchar(45)")]
        public string RouterId { get; set; }

        /// <summary>
        /// Router id
        /// </summary>
        [JsonProperty]
        [Column(Name = "permission_id", DbType = "varchar(45)")]
        public string PermissionId { get; set; }

        /// <summary>
        /// Written only on insert, because CanUpdate is false.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Set from database server local time on each insert and update.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
