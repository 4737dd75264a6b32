using FreeSql;
using FreeSql.DataAnnotations;

using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 菜单分类关联的税表(menu_category_to_tax)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_category_to_tax")]
public class MenuCategoryToTax
{

    /// <summary>
    /// 主键id
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 分类id
    /// </summary>
    [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
    public string ItemId { get; set; } = default!;

    /// <summary>
    /// 排序数字，越大越排前
    /// </summary>
    [JsonProperty, Column(Name = "sort", DbType = "int unsigned")]
    public uint Sort { get; set; }

    /// <summary>
    /// 税率名称
    /// </summary>
    [JsonProperty, Column(Name = "tax_id", DbType = "varchar(45)")]
    public string TaxId { get; set; } = default!;

    /// <summary>
    /// 菜单分类的税名称
    /// </summary>
    [JsonProperty, Navigate("TaxId", TempPrimary = "Id")]
    public SettingTax CategoryTax { get; set; } = default!;
}
