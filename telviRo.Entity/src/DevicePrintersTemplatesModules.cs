/*
 * Maps device_printers_templates_modules rows, each a keyed module string with a copy count,
 * belonging to one template through TemplateId.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
  [JsonObject(MemberSerialization.OptIn)]
  [Table(Name = "device_printers_templates_modules")]
  public class DevicePrintersTemplatesModules
  {
    [JsonProperty]
    [Snowflake]
    [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; }
    /// <summary>
    /// Unsigned tinyint, so the copy count ranges from 0 to 255.
    /// </summary>
    [JsonProperty]
    [Column(Name = "copy", DbType = "tinyint unsigned")]
    public byte Copy { get; set; }//打印数量
    [JsonProperty]
    [Column(Name = "key", DbType = "varchar(145)")]
    public string Key { get; set; }//键
    [JsonProperty]
    [Column(Name = "module", DbType = "varchar(145)")]
    public string Module { get; set; }//模块,字符串类型
    [JsonProperty]
    [Column(Name = "template_id", DbType = "varchar(45)")]
    public string TemplateId { get; set; }//模板ID
  }
}
