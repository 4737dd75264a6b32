/*
 * Maps system_permissions rows, each holding a group, a title and a description. It also has a
 * navigation list of router link rows that FreeSql loads only when a query includes it. Every
 * member is marked for opt-in JSON serialization, and timestamps come from database server time.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// Permissions(system_permissions)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_permissions")]
    public class SystemPermissions
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Up to 100 characters. The property name matches the column name.
        /// </summary>
        [JsonProperty]
        [Column(Name = "group", DbType = "varchar(100)")]
        public string Group { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(100)")]
        public string Title { get; set; }

        /// <summary>
        /// Capped at 245 characters by the column type.
        /// </summary>
        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Not a column but a one-to-many navigation list. It is filled only when a query includes
        /// it, and with opt-in JSON it is still written, as null when not loaded.
        /// </summary>
        [JsonProperty]
        [Navigate("RouterId")]
        public List<SystemPermissionRouters> SystemPermissionRouter { get; set; }
    }
}
