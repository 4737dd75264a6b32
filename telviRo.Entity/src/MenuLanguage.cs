/*
 * Stores a per-language Name for a menu item, keyed by ItemId and an unsigned LanguageId, with an
 * extra Key string. MenuItems.Languages loads these rows by matching ItemId to the item's Id.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 菜单语言类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_language")]
    public class MenuLanguage
    {
		
		/// <summary>
		/// A string primary key of up to 45 characters, marked [Snowflake] like the keys of the
		/// other menu tables.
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
		/// 关键字
		/// </summary>
		[JsonProperty] 
		[Column(Name = "key",DbType = "varchar(45)")]
        public string Key { get; set; }
		
		/// <summary>
		/// 名称
		/// </summary>
		[JsonProperty] 
		[Column(Name = "name",DbType = "varchar(254)")]
        public string Name { get; set; }
		
		/// <summary>
		/// 语言id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "language_id",DbType = "int unsigned")]
        public uint LanguageId { get; set; }
    }
}
