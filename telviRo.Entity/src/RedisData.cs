/*
 * Maps the redis_data table as key/value rows: each row is found by its RedisKey string and keeps
 * its payload as text, with creation and update times taken from the database clock.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "redis_data")]
        public class RedisData
        {
            [JsonProperty][Column(Name = "redis_key", DbType = "varchar(45)", IsPrimary = true)] public string RedisKey { get; set; }

        /// <summary>
        /// A text column, so the payload has no length cap in the mapping, unlike the 45-character
        /// key.
        /// </summary>
        [JsonProperty][Column(Name = "data", DbType = "text")] 
             public string Data {get;set;}

        [JsonProperty][Column(Name = "created_at", DbType = "timestamp",ServerTime = DateTimeKind.Local, CanUpdate = false)] 
             public DateTime ? CreatedAt {get;set;}

        [JsonProperty][Column(Name = "updated_at", DbType = "timestamp",ServerTime = DateTimeKind.Local)] 
             public DateTime ? UpdatedAt {get;set;}

           }
}
