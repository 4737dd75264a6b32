/*
 * Maps one row of the inventory_shipping_address table to an object that FreeSql reads and writes
 * and Newtonsoft.Json serializes. The attributes on each property set its column name and SQL
 * type. Opt-in JSON serializes only members tagged JsonProperty, and here that is every property.
 * The class has the same columns and sizes as InventorySuppliers, but it has no navigation list.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "inventory_shipping_address")]
    public class InventoryShippingAddress 
	{
	    /// <summary>
	    /// The key is a varchar(45) string rather than a number, so any id assigned must fit in 45
	    /// characters.
	    /// </summary>
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "city", DbType = "varchar(45)")]
	    public String City {get;set;}
	
	    [JsonProperty, Column(Name = "contact", DbType = "varchar(45)")]
	    public String Contact {get;set;}
	
	    [JsonProperty, Column(Name = "description", DbType = "varchar(245)")]
	    public String Description {get;set;}
	
	    [JsonProperty, Column(Name = "email", DbType = "varchar(45)")]
	    public String Email {get;set;}
	
	    [JsonProperty, Column(Name = "fax", DbType = "varchar(45)")]
	    public String Fax {get;set;}
	
	    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
	    public String Name {get;set;}
	
	    [JsonProperty, Column(Name = "option", DbType = "varchar(45)")]
	    public String Option {get;set;}
	
	    [JsonProperty, Column(Name = "phone", DbType = "varchar(45)")]
	    public String Phone {get;set;}
	
	    [JsonProperty, Column(Name = "state", DbType = "varchar(45)")]
	    public String State {get;set;}
	
	    [JsonProperty, Column(Name = "street", DbType = "varchar(245)")]
	    public String Street {get;set;}
	
	    [JsonProperty, Column(Name = "website", DbType = "varchar(245)")]
	    public String Website {get;set;}
	
	    [JsonProperty, Column(Name = "zipcode", DbType = "varchar(6)")]
	    public String Zipcode {get;set;}
	
	    /// <summary>
	    /// ServerTime takes this timestamp from the database clock in local time. CanUpdate = false
	    /// keeps later updates from overwriting the insert time.
	    /// </summary>
	    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
	    public DateTime CreatedAt {get;set;}
	
	    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
	    public DateTime? UpdatedAt {get;set;}
         
	}
}
