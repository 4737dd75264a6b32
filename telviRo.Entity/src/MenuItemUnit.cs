using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 商品计量单位类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_item_units")]
    public class MenuItemUnit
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
		/// 名称
		/// </summary>
		[JsonProperty] 
		[Column(Name = "name",DbType = "varchar(45)")]
        public string Name { get; set; } = string.Empty;
		
		/// <summary>
		/// 数量
		/// </summary>
		[JsonProperty] 
		[Column(Name = "quantity",DbType = "int unsigned")]
        public int Quantity { get; set; }
		
		/// <summary>
		/// 价格
		/// </summary>
		[JsonProperty] 
		[Column(Name = "price")]
        public decimal Price { get; set; }
    }
}
