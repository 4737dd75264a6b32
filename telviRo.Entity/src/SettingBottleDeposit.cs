/*
 * Maps one row of setting_bottle_deposit: a named decimal amount with an optional sort position
 * and status, keyed by a string Id.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_bottle_deposit")]
        public class SettingBottleDeposit
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "name", DbType = "varchar(45)")] 
             public string Name {get;set;}

        [JsonProperty][Column(Name = "sort", DbType = "int")] 
             public int ? Sort {get;set;}

        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte ? Status {get;set;}

        /// <summary>
        /// No DbType is given, so the column type comes from FreeSql's default mapping for decimal;
        /// being non-nullable, a new object writes 0.
        /// </summary>
        [JsonProperty][Column(Name = "value")] 
             public decimal  Value {get;set;}

           }
}
