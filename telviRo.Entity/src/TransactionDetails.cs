/*
 * Maps a transaction_details row, which keeps the items of the transaction named by TransId as a
 * single text value.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Transaction details(transaction_details)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "transaction_details")]
    public class TransactionDetails
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Id of the related row in transactions, stored as a plain varchar(45) with no navigation
        /// declared here.
        /// </summary>
        [JsonProperty]
        [Column(Name = "trans_id", DbType = "varchar(45)")]
        public string TransId { get; set; }

        /// <summary>
        /// A text column, so the item list is held as one string and any parsing of it happens
        /// outside this class.
        /// </summary>
        [JsonProperty]
        [Column(Name = "tx_items", DbType = "text")]
        public string TxItems { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
