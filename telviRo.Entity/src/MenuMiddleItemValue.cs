using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 菜单属性中间表类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_middle_item_value")]
    public class MenuMiddleItemValue
    {
		
		/// <summary>
		/// id
		/// </summary>
		[JsonProperty] 
		[Snowflake]
		[Column(Name = "id",DbType = "varchar(45)",IsPrimary = true)]
        public string Id { get; set; }
		
		/// <summary>
		/// 菜单id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "item_id",DbType = "varchar(45)")]
        public string ItemId { get; set; }
		
		/// <summary>
		/// 属性id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "value_id",DbType = "varchar(45)")]
        public string ValueId { get; set; }
    }
}
