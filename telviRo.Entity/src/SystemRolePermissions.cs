/*
 * Maps system_role_permissions, a link table that pairs a role id with a permission id, both as
 * varchar(45) strings. It declares no navigation properties, so related rows must be loaded
 * separately. Timestamps are set from database server time.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Permissions of a role(system_role_permissions)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_role_permissions")]
    public class SystemRolePermissions
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Plain string id with no navigation declared to the role.
        /// </summary>
        [JsonProperty]
        [Column(Name = "role_id", DbType = "varchar(45)")]
        public string RoleId { get; set; }

        [JsonProperty]
        [Column(Name = "permission_id", DbType = "varchar(45)")]
        public string PermissionId { get; set; }

        /// <summary>
        /// Creation time, kept unchanged on updates because CanUpdate is false.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
