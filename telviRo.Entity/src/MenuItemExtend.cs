using FreeSql.DataAnnotations;

using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// menu_items)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "menu_items")]
public class MenuItemExtend
{


    /// <summary>
    /// 主键表
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 菜品缩写
    /// </summary>
    [JsonProperty, Column(Name = "abbreviation", DbType = "varchar(45)")]
    public string Abbreviation { get; set; } = string.Empty;

    /// <summary>
    /// 背景颜色
    /// </summary>
    [JsonProperty, Column(Name = "bg_color", DbType = "varchar(45)")]
    public string BgColor { get; set; } = string.Empty;

    /// <summary>
    /// 描述文字
    /// </summary>
    [JsonProperty, Column(Name = "description", DbType = "varchar(245)")]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// icon路径
    /// </summary>
    [JsonProperty, Column(Name = "icon", DbType = "varchar(245)")]
    public string Icon { get; set; } = default!;

    /// <summary>
    /// 菜单名称
    /// </summary>
    [JsonProperty, Column(Name = "name", DbType = "varchar(245)")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// UPC码
    /// </summary>
    [JsonProperty, Column(Name = "upc", DbType = "varchar(45)")]
    public string UPC { get; set; } = string.Empty;

    /// <summary>
    /// 计数单位,每个
    /// </summary>
    [JsonProperty, Column(Name = "unit", DbType = "varchar(45)")]
    public string Unit { get; set; } = default!;

    /// <summary>
    /// 1：需要age验证，2：不需要age验证
    /// </summary>
    [JsonProperty, Column(Name = "is_check_id", DbType = "tinyint")]
    public sbyte? IsCheckId { get; set; }

    /// <summary>
    /// 1:可折扣，2；不可折扣
    /// </summary>
    [JsonProperty, Column(Name = "is_discountable", DbType = "tinyint")]
    public sbyte? IsDiscountable { get; set; }

    /// <summary>
    /// 1:非食物类，0：食物类的分类
    /// </summary>
    [JsonProperty, Column(Name = "is_ebt", DbType = "tinyint")]
    public sbyte IsEbt { get; set; }

    /// <summary>
    /// 是否免税
    /// </summary>
    [JsonProperty, Column(Name = "is_tax_free", DbType = "tinyint")]
    public sbyte IsTaxFree { get; set; }

    /// <summary>
    /// The property is a short, but the column is tinyint unsigned, which holds only 0 to 255. A
    /// negative value or one above 255 fits the property but not the column. Keep every value in
    /// that range, or widen the column and the property together.
    /// </summary>
    [JsonProperty, Column(Name = "item_type", DbType = "tinyint unsigned")]
    public short ItemType { get; set; }

    /// <summary>
    /// 瓶子保证金税率关联ID
    /// </summary>
    [JsonProperty, Column(Name = "bottle_deposit_id", DbType = "int unsigned")]
    public uint BottleDepositId { get; set; }

    /// <summary>
    /// 品牌关联ID
    /// </summary>
    [JsonProperty, Column(Name = "brand_id", DbType = "int unsigned")]
    public uint BrandId { get; set; }

    /// <summary>
    /// SKU keys
    /// </summary>
    [JsonProperty, Column(Name = "sku_keys", DbType = "text")]
    public string SkuKeys { get; set; } = default!;



    /// <summary>
    /// display
    /// </summary>
    [JsonProperty, Column(Name = "is_display", DbType = "tinyint")]
    public sbyte? IsDisplay { get; set; }

    /// <summary>
    /// for kiosk mode,  product price should be more than mutiple overflow price, then it can Continue order.
    /// </summary>
    [JsonProperty, Column(Name = "overflow_amount")]
    public decimal OverflowAmount { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
    public sbyte? Status { get; set; }

    /// <summary>
    /// 排序数字，越大越排前
    /// </summary>
    [JsonProperty, Column(Name = "sort", DbType = "int")]
    public int? Sort { get; set; }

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
    /// 菜单关联分类表
    /// </summary>
    [JsonProperty, Navigate("ItemId")]
    public List<MenuCategoriesToItems> Categories { get; set; } = default!;
}
