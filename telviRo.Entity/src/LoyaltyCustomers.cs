/*
 * Maps a loyalty member in loyalty_customers with contact details, credit, point and sales-point
 * balances, and tinyint flags. The LoyaltyPromotions and Transactions lists are marked IsIgnore,
 * so FreeSql neither stores nor loads them; code must fill them, yet they still appear in JSON.
 * Levels is the only database navigation and is matched on the Level string.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_customers")]
    public class LoyaltyCustomers 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "barcode", DbType = "varchar(45)")]
	    public String Barcode {get;set;}
	
	    [JsonProperty, Column(Name = "birthday", DbType = "date")]
	    public DateTime? Birthday {get;set;}
	
	    [JsonProperty, Column(Name = "city", DbType = "varchar(45)")]
	    public String City {get;set;}
	
	    /// <summary>
	    /// Credits, Points and SalesPoints are non-nullable decimals, so a new object starts each
	    /// at 0, and the columns use FreeSql's default decimal type.
	    /// </summary>
	    [JsonProperty, Column(Name = "credits")]
	    public Decimal Credits {get;set;}
	
	    [JsonProperty, Column(Name = "company", DbType = "varchar(100)")]
	    public String Company {get;set;}
	
	    [JsonProperty, Column(Name = "email", DbType = "varchar(100)")]
	    public String Email {get;set;}
	
	    [JsonProperty, Column(Name = "level", DbType = "varchar(45)")]
	    public String Level {get;set;}
	
	    /// <summary>
	    /// MemberId and Barcode are varchar(45) columns separate from Id; nothing here ties them to
	    /// it.
	    /// </summary>
	    [JsonProperty, Column(Name = "member_id", DbType = "varchar(45)")]
	    public String MemberId {get;set;}
	
	    [JsonProperty, Column(Name = "name", DbType = "varchar(145)")]
	    public String Name {get;set;}
	
	    /// <summary>
	    /// Gender is the only nullable flag, so the other flags read as 0 when unset.
	    /// </summary>
	    [JsonProperty, Column(Name = "gender", DbType = "tinyint")]
	    public SByte? Gender {get;set;}
	
	    [JsonProperty, Column(Name = "optional", DbType = "varchar(45)")]
	    public String Optional {get;set;}
	
	    [JsonProperty, Column(Name = "phone", DbType = "varchar(45)")]
	    public String Phone {get;set;}
	
	    [JsonProperty, Column(Name = "points")]
	    public Decimal Points {get;set;}
	
	    [JsonProperty, Column(Name = "sales_points")]
	    public Decimal SalesPoints {get;set;}
	
	    [JsonProperty, Column(Name = "state", DbType = "varchar(45)")]
	    public String State {get;set;}
	
	    [JsonProperty, Column(Name = "is_staff", DbType = "tinyint")]
	    public SByte IsStaff {get;set;}
	
	    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
	    public SByte Status {get;set;}
	
	    [JsonProperty, Column(Name = "street", DbType = "varchar(200)")]
	    public String Street {get;set;}
	
	    /// <summary>
	    /// This Zipcode allows 5 characters, one fewer than the supplier and shipping-address
	    /// tables.
	    /// </summary>
	    [JsonProperty, Column(Name = "zipcode", DbType = "varchar(5)")]
	    public String Zipcode {get;set;}
	
	    [JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
	    public String Notes {get;set;}
	
	    [JsonProperty, Column(Name = "is_tax_free", DbType = "tinyint")]
	    public SByte IsTaxFree {get;set;}
	
	    [JsonProperty, Column(Name = "is_promotion_msg", DbType = "tinyint")]
	    public SByte IsPromotionMSG {get;set;}
	
	    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
	    public DateTime? CreatedAt {get;set;}
	
	    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
	    public DateTime? UpdatedAt {get;set;}
	
	    /// <summary>
	    /// Not a column: the list holds only what code assigns to it, and it is serialized when
	    /// set.
	    /// </summary>
	    [JsonProperty, Column(IsIgnore = true)]
	    public List<LoyaltyPromotions> LoyaltyPromotions {get;set;}
	
	    [JsonProperty, Column(IsIgnore = true)]
	    public List<Transactions> Transactions {get;set;}
	
	    /// <summary>
	    /// Level holds the key of a LoyaltyLevels row, so Navigate("Level") matches that string to
	    /// LoyaltyLevels.Id.
	    /// </summary>
	    [JsonProperty, Navigate("Level")]
	    public LoyaltyLevels Levels {get;set;}
	
	}
}
