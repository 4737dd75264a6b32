/*
 * Maps setting_refund_notes: each row is a note of up to 200 characters with a nullable IsRestock
 * tinyint flag, keyed by a string Id.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_refund_notes")]
        public class SettingRefundNotes
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "is_restock", DbType = "tinyint")] 
             public sbyte ? IsRestock {get;set;}

        [JsonProperty][Column(Name = "note", DbType = "varchar(200)")] 
             public string Note {get;set;}

           }
}
