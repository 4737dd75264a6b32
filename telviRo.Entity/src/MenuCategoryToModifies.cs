using FreeSql.DataAnnotations;

using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 菜单分类关联属性表(menu_category_to_modifies)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_category_to_modifies")]
public class MenuCategoryToModifies
{

    /// <summary>
    /// 菜单分类关联属性表
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 菜品分类的ID
    /// </summary>
    [JsonProperty, Column(Name = "category_id", DbType = "varchar(45)")]
    public string CategoryId { get; set; } = default!;

    /// <summary>
    /// 菜品分类属性的ID
    /// </summary>
    [JsonProperty, Column(Name = "modify_id", DbType = "varchar(45)")]
    public string ModifyId { get; set; } = default!;

    /// <summary>
    /// 排序数字，越大越排前
    /// </summary>
    [JsonProperty, Column(Name = "sort", DbType = "int unsigned")]
    public uint Sort { get; set; }
}
