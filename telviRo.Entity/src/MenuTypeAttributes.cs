/*
 * Maps a named attribute that belongs to a type, stored as rows of menu_type_attributes.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 菜单属性类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "menu_type_attributes")]
    public class MenuTypeAttributes
    {
		
		/// <summary>
		/// id
		/// </summary>
		[JsonProperty] 
		[Snowflake]
		[Column(Name = "id",DbType = "varchar(45)",IsPrimary = true)]
        public string Id { get; set; }
		
		/// <summary>
		/// The attribute name, limited to 45 characters by the column type.
		/// </summary>
		[JsonProperty] 
		[Column(Name = "name",DbType = "varchar(45)")]
        public string Name { get; set; }
		
		/// <summary>
		/// Nullable, so an attribute can be stored without a type.
		/// </summary>
		[JsonProperty] 
		[Column(Name = "type_id",DbType = "int unsigned")]
        public uint? TypeId { get; set; }
    }
}
