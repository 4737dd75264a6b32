/*
 * Maps gift_card_lists rows: a card number, its PIN, remaining credits, an optional expiry date
 * and a contact phone, with timestamps stamped by FreeSql from server local time.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card_lists")]
    public class GiftcardLists
    {
        [JsonProperty] [Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; } 

        [JsonProperty, Column(Name = "credits")]
        public decimal Credits { get; set; }

        [JsonProperty, Column(Name = "card_number", DbType = "varchar(45)")]
        public string CardNumber { get; set; }

        /// <summary>
        /// Date column with no time part; nullable, so a card can exist without an expiry date.
        /// </summary>
        [JsonProperty, Column(Name = "expired", DbType = "date")]
        public DateTime? Expired { get; set; }

        /// <summary>
        /// The varchar(11) column holds at most 11 characters, so a phone number with a country
        /// code and separators, such as "+1 555 010 9999", is longer than the column allows.
        /// </summary>
        [JsonProperty, Column(Name = "phone", DbType = "varchar(11)")]
        public string Phone { get; set; }

        [JsonProperty, Column(Name = "pin", DbType = "varchar(45)")]
        public string Pin { get; set; }
        /// <summary>
        /// Nullable status, so null stays distinct from 0.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }      
    }
}
