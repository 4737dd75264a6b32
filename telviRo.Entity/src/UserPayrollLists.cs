/*
 * Maps user_payroll_lists, one row per payroll batch, with a date range kept as a varchar(50)
 * string rather than parsed dates.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 工资批次
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "user_payroll_lists")]
    public class UserPayrollLists
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "varchar(45)"), Snowflake] public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "date_range", DbType = "varchar(50)")] public string DateRange { get; set; }

        /// <summary>
        /// Amount and Hours set no DbType, so their precision and scale come from FreeSql defaults
        /// rather than from this entity.
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount")] public decimal Amount { get; set; }

        [JsonProperty]
        [Column(Name = "hours")] public decimal Hours { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", ServerTime = DateTimeKind.Local, CanUpdate = false, DbType = "timestamp")] public DateTime CreatedAt { get; set; }

        /// <summary>
        /// UpdatedAt is a non-nullable DateTime here, unlike in TransactionTips and Users.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", ServerTime = DateTimeKind.Local, CanUpdate = true, DbType = "timestamp")] public DateTime UpdatedAt { get; set; }
    }
}
