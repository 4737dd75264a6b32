/*
 * Links a menu item to a supplier as one row of menu_item_supplier, keyed by a string Id.
 * MenuItems.MenuItemSuppliers loads these rows by ItemId, and each row reaches its supplier record
 * through SupplierId.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 菜单供应商中间表类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_item_supplier")]
    public class MenuItemSupplier
    {
		
		/// <summary>
		/// id
		/// </summary>
		[JsonProperty] 
		[Snowflake]
		[Column(Name = "id",DbType = "varchar(45)",IsPrimary = true)]
        public string Id { get; set; }
		
		/// <summary>
		/// 商品id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "item_id",DbType = "varchar(45)")]
        public string ItemId { get; set; }
		
		/// <summary>
		/// 排序号 备用字段
		/// </summary>
		[JsonProperty] 
		[Column(Name = "sort",DbType = "int")]
        public int? Sort { get; set; }
		
		/// <summary>
		/// 供应商id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "supplier_id",DbType = "varchar(45)")]
        public string SupplierId { get; set; }

		/// <summary>
		/// Many-to-one navigation: FreeSql matches SupplierId against the primary key of
		/// InventorySuppliers when the query includes it.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemSupplier.SupplierId))]
		public InventorySuppliers ItemSupplier { get; set; }
    }
}
