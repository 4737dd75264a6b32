/*
 * Maps one row of system_role_users, which links a user id to a role id. FreeSql attributes define
 * how it is stored. Newtonsoft.Json serializes it on an opt-in basis, and every shown property has
 * [JsonProperty], so all of them reach JSON, including the loaded SystemRole list.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// Roles of a user(system_role_users)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "system_role_users")]
    public class SystemRoleUsers
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "role_id", DbType = "varchar(45)")]
        public string RoleId { get; set; }

        [JsonProperty]
        [Column(Name = "user_id", DbType = "varchar(45)")]
        public string UserId { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Joins SystemRoles.Id to this row's RoleId. Id is the primary key of system_roles, so the
        /// list holds at most one role.
        /// </summary>
        [JsonProperty]
        [Navigate("Id", TempPrimary = "RoleId")]
        public List<SystemRoles> SystemRole { get; set; }
    }
}
