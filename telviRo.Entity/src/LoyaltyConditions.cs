/*
 * Maps one loyalty_conditions row, tied to a level by LevelId, for FreeSql storage and Newtonsoft
 * JSON.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace telviRo.Entity
{
	
	/// <summary>
	/// Opt-in serialization: only members marked JsonProperty reach JSON, so new properties need it
	/// too.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_conditions")]
    public class LoyaltyConditions 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "level_id", DbType = "varchar(45)")]
	    public String LevelId {get;set;}
	
	    /// <summary>
	    /// Signed tinyint holds -128 to 127, while Type below is unsigned, 0 to 255.
	    /// </summary>
	    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
	    public SByte Status {get;set;}
	
	    [JsonProperty, Column(Name = "type", DbType = "tinyint unsigned")]
	    public Byte Type {get;set;}
	
	    [JsonProperty, Column(Name = "value", DbType = "varchar(45)")]
	    public String Value {get;set;}
	
	}
}
