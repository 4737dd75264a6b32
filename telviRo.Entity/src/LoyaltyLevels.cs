/*
 * Maps a loyalty tier in loyalty_levels with a name, a point value and a signed permission flag.
 * Promotions loads the LoyaltyLevelPromotions rows whose LevelId equals this Id. Each of those
 * rows can in turn load its promotions, so a level reaches its promotions through two navigations.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_levels")]
    public class LoyaltyLevels 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
	    public String Name {get;set;}
	
	    [JsonProperty, Column(Name = "point")]
	    public Decimal Point {get;set;}
	
	    [JsonProperty, Column(Name = "permission", DbType = "tinyint")]
	    public SByte Permission {get;set;}
	
	    [JsonProperty, Navigate("LevelId")]
	    public List<LoyaltyLevelPromotions> Promotions { get; set; }
}
}
