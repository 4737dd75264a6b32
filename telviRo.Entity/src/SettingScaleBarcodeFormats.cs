/*
 * Maps setting_scale_barcode_formats rows, each with format, rule, title and departments strings
 * of at most 45 characters. DepartmentResponse is a list of SettingBarcodeDepartmentModel that
 * exists only in memory and in JSON.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using telviRo.Entity.Model;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_scale_barcode_formats")]
        public class SettingScaleBarcodeFormats
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        [JsonProperty][Column(Name = "format", DbType = "varchar(45)")] 
             public string Format {get;set;}

        [JsonProperty][Column(Name = "rule", DbType = "varchar(45)")] 
             public string Rule {get;set;}

        [JsonProperty][Column(Name = "title", DbType = "varchar(45)")] 
             public string Title {get;set;}

        [JsonProperty][Column(Name = "departments", DbType = "varchar(45)")] 
             public string Departments {get;set;}

            /// <summary>
            /// IsIgnore = true keeps this list out of the table, so FreeSql never reads or writes
            /// it. JsonProperty still puts it into JSON, where it stays null unless other code sets
            /// it.
            /// </summary>
            [JsonProperty]
            [Column(IsIgnore = true)]
            public List<SettingBarcodeDepartmentModel> DepartmentResponse { get; set; }
        }
}
