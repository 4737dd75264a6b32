/*
 * Maps the setting_home table, where each row describes one entry by name, key, url, icon, class
 * name and background colour, plus sort and status. Unlike most of these entities it has no
 * Serializable attribute, so only its FreeSql and JSON attributes apply.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_home")]
        public class SettingHome
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "bg_color", DbType = "varchar(45)")] 
             public string BgColor {get;set;}

        [JsonProperty][Column(Name = "class_name", DbType = "varchar(45)")] 
             public string ClassName {get;set;}

        [JsonProperty][Column(Name = "icon", DbType = "varchar(100)")] 
             public string Icon {get;set;}

        [JsonProperty][Column(Name = "key", DbType = "varchar(100)")] 
             public string Key {get;set;}

        [JsonProperty][Column(Name = "name", DbType = "varchar(100)")] 
             public string Name {get;set;}

        [JsonProperty][Column(Name = "url", DbType = "varchar(100)")] 
             public string Url {get;set;}

        /// <summary>
        /// Sort is nullable but Status is not: a missing sort reads back as null, while a new
        /// object's Status is 0 and that 0 is written on insert.
        /// </summary>
        [JsonProperty][Column(Name = "sort", DbType = "int")] 
             public int ? Sort {get;set;}

        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte  Status {get;set;}

           }
}
