/*
 * Maps one row of the purchase_order_lists table through FreeSql and converts it to and from JSON
 * with Newtonsoft. OptIn serialization means only members marked JsonProperty are written or read.
 * The row holds order and confirm dates, supplier and shipping text, tinyint flags and audit
 * timestamps. Items links the row to its PurchaseOrderItems through their OrderId.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "purchase_order_lists")]
        public class PurchaseOrderLists
        {
            /// <summary>
            /// String primary key of up to 45 characters; the Items navigation matches this value
            /// against each item's OrderId.
            /// </summary>
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        /// <summary>
        /// Nullable, so a row with no confirm_date reads back as null rather than
        /// DateTime.MinValue; OrderDate below works the same way.
        /// </summary>
        [JsonProperty][Column(Name = "confirm_date", DbType = "timestamp")] 
             public DateTime ? ConfirmDate {get;set;}

        [JsonProperty][Column(Name = "description", DbType = "varchar(245)")] 
             public string Description {get;set;}

        [JsonProperty][Column(Name = "notes", DbType = "varchar(245)")] 
             public string Notes {get;set;}

        [JsonProperty][Column(Name = "operator", DbType = "varchar(45)")] 
             public string Operator {get;set;}

        [JsonProperty][Column(Name = "order_date", DbType = "timestamp")] 
             public DateTime ? OrderDate {get;set;}

        [JsonProperty][Column(Name = "reference_id", DbType = "varchar(100)")] 
             public string ReferenceId {get;set;}

        [JsonProperty][Column(Name = "shipping_detail", DbType = "text")] 
             public string ShippingDetail {get;set;}

        /// <summary>
        /// Non-nullable sbyte over a tinyint column, so a new object starts at 0 and that 0 is
        /// written on insert unless it is set; Status behaves the same way.
        /// </summary>
        [JsonProperty][Column(Name = "is_sended", DbType = "tinyint")] 
             public sbyte  IsSended {get;set;}

        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte  Status {get;set;}

        [JsonProperty][Column(Name = "supplier_detail", DbType = "text")] 
             public string SupplierDetail {get;set;}

        [JsonProperty][Column(Name = "supplier_name", DbType = "varchar(200)")] 
             public string SupplierName {get;set;}

        [JsonProperty][Column(Name = "shipping_name", DbType = "varchar(200)")] 
             public string ShippingName {get;set;}

        /// <summary>
        /// ServerTime lets the database clock supply the value, and CanUpdate = false keeps
        /// created_at out of UPDATE statements, so the insert time stays.
        /// </summary>
        [JsonProperty][Column(Name = "created_at", DbType = "timestamp",ServerTime = DateTimeKind.Local, CanUpdate = false)] 
             public DateTime  CreatedAt {get;set;}

        [JsonProperty][Column(Name = "updated_at", DbType = "timestamp",ServerTime = DateTimeKind.Local)] 
             public DateTime ? UpdatedAt {get;set;}

        /// <summary>
        /// Navigate("OrderId") makes this a one-to-many link that FreeSql fills with the
        /// PurchaseOrderItems whose OrderId equals this Id; it is not a column of this table.
        /// </summary>
        [JsonProperty][Navigate("OrderId")] public List<PurchaseOrderItems> Items { get; set; }
    }
}
