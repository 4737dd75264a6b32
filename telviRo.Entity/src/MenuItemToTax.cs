/*
 * Assigns a tax setting to a menu item, one row per pair in menu_item_to_tax, with an unsigned
 * Sort value. MenuItems.Taxes gathers these rows by ItemId, and ItemTax resolves the tax record.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
using Pos.Entity;
namespace telviRo.Entity
{
    /// <summary>
    /// 商品对应税费类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_item_to_tax")]
    public class MenuItemToTax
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
		/// 排序字段
		/// </summary>
		[JsonProperty] 
		[Column(Name = "sort",DbType = "int unsigned")]
        public uint Sort { get; set; }
		
		/// <summary>
		/// 税费id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "tax_id",DbType = "varchar(45)")]
        public string TaxId { get; set; }

		/// <summary>
		/// Many-to-one navigation: TaxId is matched against the primary key of SettingTax when the
		/// query includes it.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(MenuItemToTax.TaxId))]
		public SettingTax ItemTax { get; set; }
    }
}
