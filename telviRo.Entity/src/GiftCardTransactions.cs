/*
 * Maps gift_card_transactions rows, each tying a gift card, identified by both CardId and
 * CardNumber, to an order and a transaction id, with three decimal amounts and the two timestamps.
 * No navigation property is declared, so loading the card or the order takes a separate query on
 * those ids.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "gift_card_transactions")]
    public class GiftCardTransactions
    {

        [JsonProperty] [Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; } 

        /// <summary>
        /// Balance, Sales and Transaction have no DbType, so their columns take FreeSql's default
        /// decimal mapping; each is non-nullable and starts at 0.
        /// </summary>
        [JsonProperty, Column(Name = "balance")]
        public decimal Balance { get; set; }

        [JsonProperty, Column(Name = "card_id", DbType = "varchar(45)")]
        public string CardId { get; set; }

        [JsonProperty, Column(Name = "card_number", DbType = "varchar(45)")]
        public string CardNumber { get; set; }

        [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }

        [JsonProperty, Column(Name = "sales")]
        public decimal Sales { get; set; }
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        [JsonProperty, Column(Name = "trans_id", DbType = "varchar(45)")]
        public string TransId { get; set; }
  

        [JsonProperty, Column(Name = "transaction")]
        public decimal Transaction { get; set; }
        [JsonProperty, Column(Name = "type", DbType = "tinyint")]
        public sbyte? Type { get; set; }

        /// <summary>
        /// Both timestamps are non-nullable here; FreeSql writes server local time on insert, and
        /// CanUpdate = false keeps CreatedAt unchanged on update.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

    }
}
