/*
 * Maps a role in system_roles: its name and description and, when loaded, the permission rows that
 * grant it. The Id is a snowflake value kept in a varchar(45) primary key.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// Roles(system_roles)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_roles")]
    public class SystemRoles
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

        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }

        /// <summary>
        /// CanUpdate = false keeps later updates from changing the creation time after the insert.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many link to the SystemRolePermissions rows whose RoleId equals this role's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("RoleId")]
        public List<SystemRolePermissions> SystemRolePermission { get; set; }
    }
}
