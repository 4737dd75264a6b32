/*
 * Maps the users table and, through FreeSql navigation properties, ties each user to its
 * department, role links, module links and salary entries. The router and permission lists live
 * only in memory and JSON and are never stored as columns, so they stay null unless assigned after
 * loading.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "users")]
    public class Users
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "varchar(45)"),Snowflake] public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "icon", DbType = "varchar(245)")] public string Icon { get; set; }

        [JsonProperty]
        [Column(Name = "barcode", DbType = "varchar(45)")] public string Barcode { get; set; }

        [JsonProperty]
        [Column(Name = "department_id", DbType = "varchar(45)")] public string DepartmentId { get; set; }

        [JsonProperty]
        [Column(Name = "employee_id", DbType = "varchar(45)")] public string EmployeeId { get; set; }

        [JsonProperty]
        [Column(Name = "name")] public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "phone", DbType = "varchar(45)")] public string Phone { get; set; }

        [JsonProperty]
        [Column(Name = "pin", DbType = "varchar(45)")] public string Pin { get; set; }

        /// <summary>
        /// Position, Sort, Status and IsReadOnly are nullable, so rows may leave them unset, and
        /// Status and IsReadOnly are tinyint columns read into sbyte.
        /// </summary>
        [JsonProperty]
        [Column(Name = "position", DbType = "int")] public int? Position { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int")] public int? Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")] public sbyte? Status { get; set; }


        [JsonProperty]
        [Column(Name = "is_read_only", DbType = "tinyint")] public sbyte? IsReadOnly { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", ServerTime = DateTimeKind.Local, CanUpdate = false, DbType = "timestamp")] public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", ServerTime = DateTimeKind.Local, CanUpdate = true, DbType = "timestamp")] public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Resolved from DepartmentId on this row, so many users can point to one StoreDepartments
        /// record.
        /// </summary>
        [JsonProperty]
        [Navigate("DepartmentId")]
        public StoreDepartments StoreDepartment { get; set; }

        /// <summary>
        /// The List navigations keyed on UserId are one-to-many, so FreeSql matches child rows
        /// whose UserId equals this user's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("UserId")]
        public List<SystemRoleUsers> Roles { get; set; }

        [JsonProperty]
        [Navigate("UserId")]
        public List<SystemModuleUsers> Modules { get; set; }
        [JsonProperty]
        [Navigate("UserId")]
        public List<UserSalaries> Salaries { get; set; }
        /// <summary>
        /// IsIgnore keeps this out of the users table while JsonProperty still serializes it, and
        /// the same holds for SystemPermissions below.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<SystemRouters>? SystemRouters { get; set; }
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<SystemPermissions>? SystemPermissions { get; set; }

    }
}
