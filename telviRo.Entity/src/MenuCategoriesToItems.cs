/*
 * Maps each row of menu_categories_to_items, a link row that places one menu item in one category
 * under one department, with its own sort number. ItemCategory and Departments are many-to-one
 * navigations found through this row's CategoryId and DepartmentId, while
 * MenuItemExtend.Categories loads these rows through ItemId. Sort is uint over an int unsigned
 * column, so it cannot hold negative values.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 菜单分类关联的菜单表
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_categories_to_items")]
public class MenuCategoriesToItems
{

    /// <summary>
    /// Primary key of the link row itself, separate from the CategoryId and ItemId pair it
    /// connects.
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// department id
    /// </summary>
    [JsonProperty, Column(Name = "department_id", DbType = "varchar(45)")]
    public string DepartmentId { get; set; } = default!;

    /// <summary>
    /// 菜单的分类id
    /// </summary>
    [JsonProperty, Column(Name = "category_id", DbType = "varchar(45)")]
    public string CategoryId { get; set; } = default!;

    /// <summary>
    /// 菜单的id
    /// </summary>
    [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
    public string ItemId { get; set; } = default!;

    /// <summary>
    /// 排序数字，越大越排前
    /// </summary>
    [JsonProperty, Column(Name = "sort", DbType = "int unsigned")]
    public uint Sort { get; set; }

    /// <summary>
    /// 菜单分类关联的菜单表
    /// </summary>
    [JsonProperty, Navigate("CategoryId")]
    public MenuCategories ItemCategory { get; set; } = default!;

    /// <summary>
    /// 菜单分类关联的部门表
    /// </summary>
    [JsonProperty, Navigate("DepartmentId")]
    public StoreDepartments Departments { get; set; } = default!;

}
