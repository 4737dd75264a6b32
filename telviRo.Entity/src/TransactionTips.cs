/*
 * Maps the transaction_tips table through FreeSql attributes and serializes through Newtonsoft, so
 * each row ties a tip amount to a transaction and an order by string id. Because of opt-in member
 * serialization, only members tagged JsonProperty are written to JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Tips
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "transaction_tips")]
    public class TransactionTips
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "varchar(45)"), Snowflake] public string Id { get; set; }

        /// <summary>
        /// decimal(10,5) keeps five digits after the point and five before, so the largest storable
        /// tip is 99999.99999, and the column is declared unsigned.
        /// </summary>
        [JsonProperty]
        [Column(Name = "tips", DbType = "decimal(10,5) unsigned")] public decimal Tips { get; set; }

        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")] public string Title { get; set; }

        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")] public sbyte Type { get; set; }

        [JsonProperty]
        [Column(Name = "tender_type", DbType = "smallint")] public short TenderType { get; set; }

        [JsonProperty]
        [Column(Name = "transaction_id", DbType = "varchar(45)")] public string TransactionId { get; set; }

        [JsonProperty]
        [Column(Name = "order_id", DbType = "varchar(45)")] public string OrderId { get; set; }

        /// <summary>
        /// ServerTime fills this from the database clock in local time, and CanUpdate = false
        /// leaves it out of updates so the insert time is kept.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", ServerTime = DateTimeKind.Local, CanUpdate = false, DbType = "timestamp")] public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", ServerTime = DateTimeKind.Local, CanUpdate = true, DbType = "timestamp")] public DateTime? UpdatedAt { get; set; }
    }
}
