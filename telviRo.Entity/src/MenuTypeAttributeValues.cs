using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 菜单属性值类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_type_attribute_values")]
    public class MenuTypeAttributeValues
    {
		
		/// <summary>
		/// id
		/// </summary>
		[JsonProperty] 
		[Snowflake]
		[Column(Name = "id",DbType = "varchar(45)",IsPrimary = true)]
        public string Id { get; set; }
		
		/// <summary>
		/// 属性id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "attribute_id",DbType = "varchar(45)")]
        public string AttributeId { get; set; }
		
		/// <summary>
		/// 名称
		/// </summary>
		[JsonProperty] 
		[Column(Name = "name",DbType = "varchar(45)")]
        public string Name { get; set; }
		
		/// <summary>
		/// 排序号 备用字段
		/// </summary>
		[JsonProperty] 
		[Column(Name = "sort",DbType = "int")]
        public int? Sort { get; set; }
    }
}
