/*
 * Maps a sellable menu item to the menu_items table and serves as the hub that the child tables
 * hang from. FreeSql fills each list navigation (Units, Categories, Taxes, Printers, Languages,
 * ItemSkus, MenuItemSuppliers) with the child rows whose ItemId equals this item's Id. Brand and
 * BottleDepositList resolve from the item's own BrandId and BottleDepositId. CreatedAt is excluded
 * from updates, and both timestamps take the database server's local time through ServerTime. Only
 * [JsonProperty] members serialize, because the class opts in.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using System.Collections.Generic;
namespace telviRo.Entity
{
    /// <summary>
    /// 菜单项
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_items")]
    public class MenuItems
    {
		
		/// <summary>
		/// menu item id | 菜单id
		/// </summary>
		[JsonProperty] 
		[Snowflake]
		[Column(Name = "id",DbType = "varchar(45)",IsPrimary = true)]
        public string Id { get; set; }
		
		/// <summary>
		/// Upc
		/// </summary>
		[JsonProperty] 
		[Column(Name = "upc",DbType = "varchar(45)")]
        public string UPC { get; set; } = string.Empty;
		
		/// <summary>
		/// 简称
		/// </summary>
		[JsonProperty] 
		[Column(Name = "abbreviation",DbType = "varchar(45)")]
        public string Abbreviation { get; set; } = string.Empty;
		
		/// <summary>
		/// 背景色值
		/// </summary>
		[JsonProperty] 
		[Column(Name = "bg_color",DbType = "varchar(45)")]
        public string BgColor { get; set; } = string.Empty;
		
		/// <summary>
		/// 字体色值
		/// </summary>
		[JsonProperty] 
		[Column(Name = "font_color",DbType = "varchar(45)")]
        public string FontColor { get; set; } = string.Empty;
		
		/// <summary>
		/// 描述
		/// </summary>
		[JsonProperty] 
		[Column(Name = "description",DbType = "varchar(245)")]
        public string Description { get; set; } = string.Empty;
		
		/// <summary>
		/// 图标
		/// </summary>
		[JsonProperty] 
		[Column(Name = "icon",DbType = "varchar(245)")]
        public string Icon { get; set; }
		
		/// <summary>
		/// 菜单名称
		/// </summary>
		[JsonProperty] 
		[Column(Name = "name",DbType = "varchar(245)")]
        public string Name { get; set; } = string.Empty;
		
		/// <summary>
		/// 是否检查
		/// id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "is_check_id",DbType = "tinyint")]
        public sbyte? IsCheckId { get; set; }
		
		/// <summary>
		/// 是否可折扣
		/// 0 否，1 是
		/// </summary>
		[JsonProperty] 
		[Column(Name = "is_discountable",DbType = "tinyint")]
        public sbyte? IsDiscountable { get; set; }
		
		/// <summary>
		/// 是否ebt
		/// 0 否 1 是 
		/// </summary>
		[JsonProperty] 
		[Column(Name = "is_ebt",DbType = "tinyint")]
        public sbyte IsEbt { get; set; }
		
		/// <summary>
		/// 是否免税
		/// 0 否 1 是
		/// </summary>
		[JsonProperty] 
		[Column(Name = "is_tax_free",DbType = "tinyint")]
        public sbyte  IsTaxFree { get; set; }
		
		/// <summary>
		/// 食品类型 0=普通 1=特殊
		/// </summary>
		[JsonProperty] 
		[Column(Name = "item_type",DbType = "tinyint unsigned")]
        public short ItemType { get; set; }
		
		/// <summary>
		/// 瓶子id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "bottle_deposit_id",DbType = "varchar(45)")]
        public string BottleDepositId { get; set; }
		
		/// <summary>
		/// 品牌id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "brand_id",DbType = "varchar(45)")]
        public string BrandId { get; set; }
		
		/// <summary>
		/// 尺寸
		/// </summary>
		[JsonProperty] 
		[Column(Name = "size",DbType = "varchar(45)")]
        public string Size { get; set; }
		
		/// <summary>
		/// 规格/键值对
		/// </summary>
		[JsonProperty] 
		[Column(Name = "sku_keys",DbType = "text")]
        public string SkuKeys { get; set; }
		
		/// <summary>
		/// 是否展示
		/// 0 否 1 是
		/// </summary>
		[JsonProperty] 
		[Column(Name = "is_display",DbType = "tinyint")]
        public sbyte? IsDisplay { get; set; }
		
		/// <summary>
		/// 溢出金额
		/// </summary>
		[JsonProperty] 
		[Column(Name = "overflow_amount")]
        public decimal OverflowAmount { get; set; }
		
		/// <summary>
		/// 状态
		/// 0 弃用 1 启用
		/// </summary>
		[JsonProperty] 
		[Column(Name = "status",DbType = "tinyint")]
        public sbyte? Status { get; set; }
		
		/// <summary>
		/// 排序号 备用字段
		/// </summary>
		[JsonProperty] 
		[Column(Name = "sort",DbType = "int")]
        public int? Sort { get; set; }
		
		/// <summary>
		/// 创建时间
		/// </summary>
		[JsonProperty]
		[Column(Name = "created_at",CanUpdate = false,DbType = "timestamp",ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }
		
		/// <summary>
		/// 更新时间
		/// </summary>
		[JsonProperty] 
		[Column(Name = "updated_at",DbType = "timestamp",ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        
		/// <summary>
		/// Not a column, so FreeSql leaves it null on reads. It only carries a value set in memory
		/// or received in JSON, separate from the Categories link rows.
		/// </summary>
		[JsonProperty] 
		[Column(IsIgnore = true)]
        public string CategoryId { get; set; }
        
		/// <summary>
		/// Also ignored by FreeSql, so it is null after a database read unless code or JSON fills
		/// it.
		/// </summary>
		[JsonProperty] 
		[Column(IsIgnore = true)]
        public string DepartmentId { get; set; }
        
		/// <summary>
		/// An ignored column: it starts at 0 on every loaded item and is never saved, so only
		/// in-memory code or JSON gives it a value.
		/// </summary>
		[JsonProperty] 
		[Column(IsIgnore = true)]
        public int Quantity { get; set; }

		/// <summary>
		/// One-to-many: the named property belongs to MenuItemUnit and is matched to this item's
		/// primary key Id.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemUnit.ItemId))]
		public List<MenuItemUnit> Units { get; set; }
		
		/// <summary>
		/// One-to-many over the MenuCategoriesToItems rows whose ItemId equals this item's Id.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuCategoriesToItems.ItemId))]
		public List<MenuCategoriesToItems> Categories { get; set; }
		
		/// <summary>
		/// One-to-many over MenuItemToTax. TempPrimary names Id as this item's side of the match,
		/// which is also its primary key.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemToTax.ItemId), TempPrimary = nameof(Id))]
		public List<MenuItemToTax> Taxes { get; set; }
		
		/// <summary>
		/// Many-to-one: this item's BrandId is matched against the SettingBrand column named
		/// through TempPrimary, here "Id".
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(BrandId), TempPrimary = nameof(Id))]
		public SettingBrand Brand { get; set; }
		
		/// <summary>
		/// One-to-many over the MenuItemToPrinters rows for this item; each row's ItemPrinter then
		/// reaches the printer.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemToPrinters.ItemId))]
		public List<MenuItemToPrinters> Printers { get; set; }
		
		/// <summary>
		/// A single SettingBottleDeposit, resolved many-to-one by matching BottleDepositId against
		/// that entity's primary key.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(BottleDepositId))]
		public SettingBottleDeposit BottleDepositList { get; set; }
		
		/// <summary>
		/// One-to-many over the MenuLanguage rows whose ItemId equals this item's Id.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuLanguage.ItemId))]
		public List<MenuLanguage> Languages { get; set; }
		
		/// <summary>
		/// One-to-many over this item's SKU rows. Each MenuItemSku can in turn navigate through its
		/// ItemId to MenuItemExtend.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemSku.ItemId))]
		public List<MenuItemSku> ItemSkus { get; set; }
		
		/// <summary>
		/// One-to-many over the MenuItemSupplier link rows, whose ItemSupplier navigation reaches
		/// the supplier records.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemSupplier.ItemId))]
		public List<MenuItemSupplier> MenuItemSuppliers { get; set; }
    }
}
