/*
 * Maps device_printers_templates rows; each template owns the DevicePrintersTemplatesModules whose
 * TemplateId holds its Id, and DevicePrinters rows point at a template the same way.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "device_printers_templates")]
    public class DevicePrintersTemplates
    {
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]


        public string Id { get; set; }
        [JsonProperty]
        [Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(145)")]
        public string Title { get; set; }
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; }
        /// <summary>
        /// One-to-many link: the string names TemplateId on the module class, so IncludeMany fills
        /// this with modules whose TemplateId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("TemplateId")]
        public List<DevicePrintersTemplatesModules> TemplateModules { get; set; }//模板模块
    }
}
