/*
 * Assigns a printer to a menu item, one row per pair in menu_item_to_printers, with an unsigned
 * Sort value. MenuItems.Printers loads these rows by ItemId, and ItemPrinter resolves the printer
 * itself.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
using Pos.Entity;

namespace telviRo.Entity
{
    /// <summary>
    /// 商品对应打印机类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_item_to_printers")]
    public class MenuItemToPrinters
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
		/// 打印机id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "printer_id",DbType = "varchar(45)")]
        public string PrinterId { get; set; }
		
		/// <summary>
		/// 排序
		/// </summary>
		[JsonProperty] 
		[Column(Name = "sort",DbType = "int unsigned")]
        public uint Sort { get; set; }

		/// <summary>
		/// Many-to-one navigation: when the query includes it, FreeSql matches PrinterId against
		/// the primary key of DevicePrinters.
		/// </summary>
		[JsonProperty]
		[Navigate(nameof(PrinterId))]
		public DevicePrinters ItemPrinter { get; set; }
    }
}
