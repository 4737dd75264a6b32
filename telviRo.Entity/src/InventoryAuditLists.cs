/*
 * Maps inventory_audit_lists rows, the header of an audit with its reference, status, operator and
 * optional confirm date. Its items and its operator are reached through the two navigation
 * properties at the end.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "inventory_audit_lists")]
    public class InventoryAuditLists
    {
        [JsonProperty] [Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; } 
        /// <summary>
        /// ConfirmDate has no ServerTime setting, so FreeSql leaves it alone and it stays null
        /// until the application sets it.
        /// </summary>
        [JsonProperty, Column(Name = "confirm_date", DbType = "timestamp")]
        public DateTime? ConfirmDate { get; set; }
        [JsonProperty, Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }
        /// <summary>
        /// The property is OperatorId, but the column it maps to is named operator.
        /// </summary>
        [JsonProperty, Column(Name = "operator", DbType = "varchar(45)")]
        public string OperatorId { get; set; }
        [JsonProperty, Column(Name = "reference_id", DbType = "varchar(100)")]
        public string ReferenceId { get; set; }
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// One-to-many link: when IncludeMany asks for it, FreeSql fills Items with the
        /// InventoryAuditItems whose OrderId equals this list's Id.
        /// </summary>
        [JsonProperty]
        [Navigate("OrderId")]
        public List<InventoryAuditItems> Items { get; set; }

        /// <summary>
        /// Many-to-one link to the Users row whose primary key equals OperatorId.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(OperatorId))]
        public Users Operator { get; set; }
    }
}
