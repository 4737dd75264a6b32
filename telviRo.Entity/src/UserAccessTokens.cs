/*
 * Maps user_access_tokens with one row per token, holding its station, its owner columns and its
 * abilities as text. LastUsedAt is nullable, so a token that has never been used keeps it null.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "user_access_tokens")]
    public class UserAccessTokens
    {
        [JsonProperty]
        [Column(Name = "id", IsPrimary = true, DbType = "varchar(45)"),Snowflake] public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "abilities", DbType = "text")] public string Abilities { get; set; }

        [JsonProperty]
        [Column(Name = "last_used_at", DbType = "timestamp")] public DateTime? LastUsedAt { get; set; }

        /// <summary>
        /// No DbType is given here or on TokenableType, so FreeSql picks its default string column
        /// type for both.
        /// </summary>
        [JsonProperty]
        [Column(Name = "name")] public string Name { get; set; }

        [JsonProperty]
        [Column(Name = "token", DbType = "varchar(200)")] public string Token { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")] public string StationId { get; set; }

        /// <summary>
        /// TokenableId and TokenableType are plain columns with no Navigate attribute, so no owner
        /// entity is loaded through them.
        /// </summary>
        [JsonProperty]
        [Column(Name = "tokenable_id", DbType = "varchar(45)")] public string TokenableId { get; set; }

        [JsonProperty]
        [Column(Name = "tokenable_type")] public string TokenableType { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", ServerTime = DateTimeKind.Local, CanUpdate = false, DbType = "timestamp")] public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", ServerTime = DateTimeKind.Local, CanUpdate = true, DbType = "timestamp")] public DateTime? UpdatedAt { get; set; }
    }
}
