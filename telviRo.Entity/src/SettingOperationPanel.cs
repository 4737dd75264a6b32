/*
 * Maps setting_operation_panel, where each row defines one panel entry. The row sets its look
 * (background, font colour, font size, icon) and what it carries (command data or a url). It also
 * records where it sits (group, sort) and its permission string. SlugKey is a plain string column
 * with no navigation declared, so FreeSql makes no join from it. Timestamps come from the database
 * clock.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_operation_panel")]
        public class SettingOperationPanel
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "background", DbType = "varchar(45)")] 
             public string Background {get;set;}

        [JsonProperty][Column(Name = "font_color", DbType = "varchar(45)")] 
             public string FontColor {get;set;}

        /// <summary>
        /// smallint maps to short?, so a font size fits from -32768 to 32767, and a NULL size reads
        /// back as null.
        /// </summary>
        [JsonProperty][Column(Name = "font_size", DbType = "smallint")] 
             public short ? FontSize {get;set;}

        [JsonProperty][Column(Name = "icon", DbType = "varchar(145)")] 
             public string Icon {get;set;}

        [JsonProperty][Column(Name = "command_data", DbType = "varchar(245)")] 
             public string CommandData {get;set;}

        [JsonProperty][Column(Name = "group", DbType = "varchar(45)")] 
             public string Group {get;set;}

        [JsonProperty][Column(Name = "permission", DbType = "varchar(45)")] 
             public string Permission {get;set;}

        [JsonProperty][Column(Name = "slug_key", DbType = "varchar(45)")] 
             public string SlugKey {get;set;}

        [JsonProperty][Column(Name = "sort", DbType = "int")] 
             public int ? Sort {get;set;}

        /// <summary>
        /// IsExtend is a nullable sbyte rather than a bool, so it can hold NULL or values other
        /// than 0 and 1.
        /// </summary>
        [JsonProperty][Column(Name = "is_extend", DbType = "tinyint")] 
             public sbyte ? IsExtend {get;set;}

        [JsonProperty][Column(Name = "status", DbType = "tinyint")] 
             public sbyte ? Status {get;set;}

        [JsonProperty][Column(Name = "url", DbType = "varchar(145)")] 
             public string Url {get;set;}

        /// <summary>
        /// CanUpdate = false keeps created_at out of updates, so the insert time set by the
        /// database stays.
        /// </summary>
        [JsonProperty][Column(Name = "created_at", DbType = "timestamp",ServerTime = DateTimeKind.Local, CanUpdate = false)] 
             public DateTime  CreatedAt {get;set;}

        [JsonProperty][Column(Name = "updated_at", DbType = "timestamp",ServerTime = DateTimeKind.Local)] 
             public DateTime ? UpdatedAt {get;set;}

           }
}
