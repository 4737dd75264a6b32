/*
 * Maps one row of setting_discount_lists: a name, a value and a flag for whether that value is a
 * percentage, along with sort order, status and timestamps from the database clock.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_discount_lists")]
        public class SettingDiscountLists
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "name", DbType = "varchar(45)")] 
             public string Name {get;set;}

        /// <summary>
        /// An unsigned int column mapped to uint?, so the sort order cannot be negative and can go
        /// above int.MaxValue.
        /// </summary>
        [JsonProperty][Column(Name = "sort", DbType = "int unsigned")] 
             public uint  ? Sort {get;set;}

        [JsonProperty][Column(Name = "is_percentage", DbType = "tinyint")] 
             public sbyte ? IsPercentage {get;set;}

        /// <summary>
        /// The value is stored as text of up to 45 characters, not as a number, so any arithmetic
        /// on it must first parse the string.
        /// </summary>
        [JsonProperty][Column(Name = "value", DbType = "varchar(45)")] 
             public string Value {get;set;}

        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte ? Status {get;set;}

        /// <summary>
        /// ServerTime takes the time from the database, and CanUpdate = false keeps the insert time
        /// through later updates.
        /// </summary>
        [JsonProperty][Column(Name = "created_at", DbType = "timestamp",ServerTime = DateTimeKind.Local, CanUpdate = false)] 
             public DateTime  CreatedAt {get;set;}

        [JsonProperty][Column(Name = "updated_at", DbType = "timestamp",ServerTime = DateTimeKind.Local)] 
             public DateTime ? UpdatedAt {get;set;}

           }
}
