/*
 * Maps each row of menu_attributes, a named attribute. Two one-to-many navigations hang off Id:
 * Languages matches MenuLanguage.ItemId, and MenuAttributeValues matches
 * MenuAttributeValues.AttributeId, so loading both gives an attribute with its translations and
 * its list of values.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// Menu Attributes(menu_attributes)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_attributes")]
public class MenuAttributes
{

    /// <summary>
    /// 主键表
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 标题
    /// </summary>
    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
    public string Name { get; set; } = default!;


    /// <summary>
    /// Plain varchar(45) id column; this class declares no navigation for it, so the related row
    /// must be queried separately.
    /// </summary>
    [JsonProperty, Column(Name = "type_id", DbType = "varchar(45)")]
    public string TypeId { get; set; } = default!;

    /// <summary>
    /// 菜单分类关联属性表
    /// </summary>
    [JsonProperty, Navigate("ItemId")]
    public List<MenuLanguage> Languages { get; set; } = default!;

    /// <summary>
    /// 菜单属性关联属性值表
    /// </summary>
    [JsonProperty, Navigate("AttributeId")]
    public List<MenuAttributeValues> MenuAttributeValues { get; set; } = default!;
}
