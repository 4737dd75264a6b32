/*
 * Maps inventory_audit_items rows: one counted item with its ids, PLU, SKU and an integer
 * quantity. An item belongs to an InventoryAuditLists row because that list's Items navigation
 * matches its OrderId against the list's Id, and the item reaches its MenuItemSku through SId.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "inventory_audit_items")]
    public class InventoryAuditItems
    {
        [JsonProperty] [Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; } 
        [JsonProperty, Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }
        [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }
        [JsonProperty, Column(Name = "item_name", DbType = "varchar(245)")]
        public string ItemName { get; set; }
        [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }
        [JsonProperty, Column(Name = "plu", DbType = "varchar(100)")]
        public string Plu { get; set; }
        /// <summary>
        /// Signed int, so a quantity can be negative as well as positive; it is non-nullable and 0
        /// by default.
        /// </summary>
        [JsonProperty, Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }
        [JsonProperty, Column(Name = "sid", DbType = "varchar(45)")]
        public string SId { get; set; }
        [JsonProperty, Column(Name = "sku", DbType = "varchar(100)")]
        public string Sku { get; set; }
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// Many-to-one link: FreeSql matches SId against MenuItemSku's primary key. The property is
        /// not virtual, so it is filled only when a query includes it.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SId))]
        public MenuItemSku ItemSku { get; set; }
    }
}
