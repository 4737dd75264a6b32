/*
 * Maps each row of menu_categories to an object that drives how a category is shown and charged.
 * Languages and Tax are one-to-many navigations that match MenuLanguage.ItemId and
 * MenuCategoryToTax.ItemId against this Id, and MenuCategoryToTax reaches SettingTax through its
 * TaxId. Department is many-to-one, found through this row's DepartmentId. The display strings
 * default to string.Empty, so an insert that leaves them unset writes empty text, while Icon and
 * DepartmentId start as null. IsTaxFree, IsEbt and IsCheckId are non-nullable sbyte, so an unset
 * flag is stored as 0, which for IsTaxFree means taxable.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// Menu Item Category(menu_categories)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_categories")]
public class MenuCategories
{
    /// <summary>
    /// 菜单分类关联属性表
    /// </summary>
    [JsonProperty, Navigate("ItemId")]
    public List<MenuLanguage> Languages { get; set; } = default!;

    /// <summary>
    /// 菜单分类关联税务表
    /// </summary>
    [JsonProperty, Navigate("ItemId")]
    public List<MenuCategoryToTax> Tax { get; set; } = default!;

    /// <summary>
    /// 主键表
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 背景顏色
    /// </summary>
    [JsonProperty, Column(Name = "bg_color", DbType = "varchar(45)")]
    public string BgColor { get; set; } = string.Empty;

    /// <summary>
    /// 字符颜色
    /// </summary>
    [JsonProperty, Column(Name = "font_color", DbType = "varchar(45)")]
    public string FontColor { get; set; } = string.Empty;

    /// <summary>
    /// 字符大小
    /// </summary>
    [JsonProperty, Column(Name = "font_size", DbType = "varchar(45)")]
    public string FontSize { get; set; } = string.Empty;

    /// <summary>
    /// 字符粗細
    /// </summary>
    [JsonProperty, Column(Name = "font_weight", DbType = "varchar(45)")]
    public string FontWeight { get; set; } = string.Empty;

    /// <summary>
    /// icon图片名称
    /// </summary>
    [JsonProperty, Column(Name = "icon", DbType = "varchar(245)")]
    public string Icon { get; set; } = default!;

    /// <summary>
    /// 标题
    /// </summary>
    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 1:non taxable, 0:taxable
    /// </summary>
    [JsonProperty, Column(Name = "is_tax_free", DbType = "tinyint")]
    public sbyte IsTaxFree { get; set; }

    /// <summary>
    /// 绑定的部门id
    /// </summary>
    [JsonProperty, Column(Name = "department_id", DbType = "varchar(45)")]
    public string DepartmentId { get; set; } = default!;

    /// <summary>
    /// 1:非食物类，0：食物类的分类
    /// </summary>
    [JsonProperty, Column(Name = "is_ebt", DbType = "tinyint")]
    public sbyte IsEbt { get; set; }

    /// <summary>
    /// 1：需要age验证，2：不需要age验证
    /// </summary>
    [JsonProperty, Column(Name = "is_check_id", DbType = "tinyint")]
    public sbyte IsCheckId { get; set; }

    /// <summary>
    /// 排序数字，越大越排前
    /// </summary>
    [JsonProperty, Column(Name = "sort", DbType = "int")]
    public int? Sort { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
    public sbyte? Status { get; set; }

    /// <summary>
    /// 創建時間
    /// </summary>
    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// 更新時間
    /// </summary>
    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }


    /// <summary>
    /// IsIgnore keeps this flag out of every query and insert, yet JsonProperty still writes it to
    /// JSON, so it only carries a selection state between code and client. An object loaded from
    /// the database has it false until calling code sets it.
    /// </summary>
    [JsonProperty, Column(IsIgnore = true)]
    public bool IsChecked { get; set; } = default!;


    /// <summary>
    /// 菜单分类关联的部门表
    /// </summary>
    [JsonProperty, Navigate("DepartmentId")]
    public StoreDepartments Department { get; set; } = default!;
}
