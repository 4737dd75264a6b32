/*
 * Maps a house_account row, whatever the class name says: one account holder's contact and address
 * details, tax data and a decimal credit balance. String lengths are capped by each column's
 * varchar size, the two timestamps are stamped by FreeSql from server local time, and no
 * navigation property links this row to other tables.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "house_account")]
    public class HouseAccountMember
    {
        [JsonProperty] [Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; } 
        [JsonProperty, Column(Name = "city", DbType = "varchar(45)")]
        public string City { get; set; }
        [JsonProperty, Column(Name = "company", DbType = "varchar(145)")]
        public string Company { get; set; }
        /// <summary>
        /// Credits has no DbType, so it uses FreeSql's default decimal column; it is non-nullable
        /// and starts at 0 on a new object.
        /// </summary>
        [JsonProperty, Column(Name = "credits")]
        public decimal Credits { get; set; }
        [JsonProperty, Column(Name = "email", DbType = "varchar(100)")]
        public string Email { get; set; }
        [JsonProperty, Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }
        [JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }
        [JsonProperty, Column(Name = "optional", DbType = "varchar(45)")]
        public string Optional { get; set; }
        [JsonProperty, Column(Name = "phone", DbType = "varchar(45)")]
        public string Phone { get; set; }
        [JsonProperty, Column(Name = "state", DbType = "varchar(45)")]
        public string State { get; set; }
        /// <summary>
        /// Nullable status, so null stays distinct from 0, unlike IsTaxFree below.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
        [JsonProperty, Column(Name = "street", DbType = "varchar(200)")]
        public string Street { get; set; }
        [JsonProperty, Column(Name = "tax_id", DbType = "varchar(45)")]
        public string TaxId { get; set; }
        /// <summary>
        /// Zipcode is varchar(5), so "12345" fits, but a ZIP+4 value such as "12345-6789" needs 10
        /// characters and exceeds the column.
        /// </summary>
        [JsonProperty, Column(Name = "zipcode", DbType = "varchar(5)")]
        public string Zipcode { get; set; }
        /// <summary>
        /// Non-nullable flag, 0 on a new object, with no null state.
        /// </summary>
        [JsonProperty, Column(Name = "is_tax_free", DbType = "tinyint")]
        public sbyte IsTaxFree { get; set; }
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }      
    }
}
