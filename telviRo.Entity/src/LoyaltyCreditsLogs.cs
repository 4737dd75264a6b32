/*
 * Logs each change to a loyalty customer's credits in loyalty_credits_logs, with the amount, type,
 * status, and the order and transaction ids it came from. The Customer navigation resolves through
 * CustomerId to LoyaltyCustomers. That class keeps its own Credits column as a separate stored
 * value, which this class does not update.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "loyalty_credits_logs")]
    public class LoyaltyCreditsLogs 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "credits")]
	    public Decimal? Credits {get;set;}
	
	    [JsonProperty, Column(Name = "customer_id", DbType = "varchar(45)")]
	    public String CustomerId {get;set;}
	
	    [JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
	    public String Notes {get;set;}
	
	    [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
	    public String OrderId {get;set;}
	
	    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
	    public SByte? Status {get;set;}
	
	    [JsonProperty, Column(Name = "trans_id", DbType = "varchar(45)")]
	    public String TransId {get;set;}
	
	    [JsonProperty, Column(Name = "type", DbType = "tinyint")]
	    public SByte Type {get;set;}
	
	    /// <summary>
	    /// CreatedAt is nullable here, yet it is still filled from server time on insert and
	    /// excluded from updates by CanUpdate = false.
	    /// </summary>
	    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
	    public DateTime? CreatedAt {get;set;}
	
	    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
	    public DateTime? UpdatedAt {get;set;}
	
	    [JsonProperty, Navigate("CustomerId")]
	    public LoyaltyCustomers Customer {get;set;}
	}
}
