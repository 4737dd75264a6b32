/*
 * Maps setting_parameters, a table of configuration values: each row files a string Value under
 * Section, Group and Key, with a title, description, type, sort and status. Every text column,
 * Value included, is capped at 45 characters, so longer values do not fit.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_parameters")]
        public class SettingParameters
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "title", DbType = "varchar(45)")] 
             public string Title {get;set;}

        [JsonProperty][Column(Name = "type", DbType = "tinyint")] 
             public sbyte ? Type {get;set;}

        [JsonProperty][Column(Name = "group", DbType = "varchar(45)")] 
             public string Group {get;set;}

        [JsonProperty][Column(Name = "key", DbType = "varchar(45)")] 
             public string Key {get;set;}

        [JsonProperty][Column(Name = "section", DbType = "varchar(45)")] 
             public string Section {get;set;}

        /// <summary>
        /// Value is always a string, so a caller that needs a number or a flag converts it itself.
        /// </summary>
        [JsonProperty][Column(Name = "value", DbType = "varchar(45)")] 
             public string Value {get;set;}

        [JsonProperty][Column(Name = "description", DbType = "varchar(45)")] 
             public string Description {get;set;}

        [JsonProperty][Column(Name = "sort", DbType = "int")] 
             public int ? Sort {get;set;}

        /// <summary>
        /// Non-nullable sbyte, so a new object's Status is 0 and that 0 is written on insert unless
        /// it is set.
        /// </summary>
        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte  Status {get;set;}

        [JsonProperty][Column(Name = "created_at", DbType = "timestamp",ServerTime = DateTimeKind.Local, CanUpdate = false)] 
             public DateTime  CreatedAt {get;set;}

        /// <summary>
        /// Here UpdatedAt is a non-nullable DateTime, so it never reads back as null; it has
        /// ServerTime but not CanUpdate = false, so updates can rewrite it.
        /// </summary>
        [JsonProperty][Column(Name = "updated_at", DbType = "timestamp",ServerTime = DateTimeKind.Local)] 
             public DateTime  UpdatedAt {get;set;}

           }
}
