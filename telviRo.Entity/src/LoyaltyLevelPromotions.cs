/*
 * Links a loyalty level to a promotion by string ids; no property here is marked primary.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_level_promotions")]
    public class LoyaltyLevelPromotions 
	{
	    [JsonProperty, Column(Name = "level_id", DbType = "varchar(45)")]
	    public string LevelId {get;set;}
	
	    [JsonProperty, Column(Name = "promotion_id", DbType = "varchar(45)")]
	    public string PromotionId {get;set;}
	
	    /// <summary>
	    /// TempPrimary matches LoyaltyPromotions.Id against this row's PromotionId instead of a
	    /// primary key.
	    /// </summary>
	    [JsonProperty, Navigate("Id", TempPrimary = "PromotionId")]
	    public List<LoyaltyPromotions> Promotions {get;set;}
	}
}
