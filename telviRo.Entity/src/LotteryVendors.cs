/*
 * Maps a lottery vendor in lottery_vendors: a string id, a name, a description and an optional
 * price whose column type falls back to FreeSql's decimal default. It has no timestamps and no
 * navigations.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "lottery_vendors")]
    public class LotteryVendors 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "description", DbType = "varchar(245)")]
	    public String Description {get;set;}
	
	    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
	    public String Name {get;set;}
	
	    [JsonProperty, Column(Name = "price")]
	    public Decimal? Price {get;set;}
	
	}
}
