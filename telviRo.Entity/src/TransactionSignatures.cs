/*
 * Maps a stored transaction signature. Transactions.SignatureId points to a row here and loads it
 * through its SignatureData navigation.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Transaction signatures(transaction_signatures)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "transaction_signatures")]
    public class TransactionSignatures
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// mediumtext holds up to 16,777,215 bytes in MySQL, leaving room for long encoded
        /// signature strings.
        /// </summary>
        [JsonProperty]
        [Column(Name = "signature", DbType = "mediumtext")]
        public string Signature { get; set; }

        /// <summary>
        /// Set at insert and left unchanged by updates because CanUpdate is false.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
