/*
 * Maps each row of menu_attribute_types to a name and a sort number. Its translations load as the
 * MenuLanguage rows whose ItemId equals this type's Id.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 菜单属性类型表(menu_attribute_types)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_attribute_types")]
public class MenuAttributeTypes
{

    /// <summary>
    /// Primary key; the Languages navigation finds its rows by matching MenuLanguage.ItemId against
    /// this value, so changing it leaves those rows unmatched.
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 类型名词
    /// </summary>
    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
    public string Name { get; set; } = default!;

    /// <summary>
    /// 排序数字，越大越排前 
    /// </summary>
    [JsonProperty, Column(Name = "sort", DbType = "int")]
    public int? Sort { get; set; }

    /// <summary>
    /// 菜单属性类型关联属性表
    /// </summary>
    [JsonProperty, Navigate("ItemId")]
    public List<MenuLanguage> Languages { get; set; } = default!;
}
