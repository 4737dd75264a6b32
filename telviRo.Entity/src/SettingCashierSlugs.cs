/*
 * Maps setting_cashier_slugs, where each row carries a Key and a Slug string plus background,
 * border and text colour strings, along with nullable type and status codes. All six text columns
 * are capped at 45 characters.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_cashier_slugs")]
        public class SettingCashierSlugs
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "background_color", DbType = "varchar(45)")] 
             public string BackgroundColor {get;set;}

        [JsonProperty][Column(Name = "border_color", DbType = "varchar(45)")] 
             public string BorderColor {get;set;}

        [JsonProperty][Column(Name = "color", DbType = "varchar(45)")] 
             public string Color {get;set;}

        [JsonProperty][Column(Name = "key", DbType = "varchar(45)")] 
             public string Key {get;set;}

        [JsonProperty][Column(Name = "slug", DbType = "varchar(45)")] 
             public string Slug {get;set;}

        /// <summary>
        /// Type and Status are nullable sbyte, so a NULL tinyint reads back as null rather than 0,
        /// and an unset value is written as NULL.
        /// </summary>
        [JsonProperty][Column(Name = "type", DbType = "tinyint")] 
             public sbyte ? Type {get;set;}

        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte ? Status {get;set;}

           }
}
