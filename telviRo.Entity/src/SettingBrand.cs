/*
 * Maps the setting_brand table, which pairs each string Id with a brand name of up to 145
 * characters; only these two JsonProperty members go into JSON.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_brand")]
        public class SettingBrand
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "name", DbType = "varchar(145)")] 
             public string Name {get;set;}

           }
}
