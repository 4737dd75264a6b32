/*
 * Stores one lottery transaction per row in lottery_transactions, tied by string ids to an order,
 * station, shift, vendor and operator. Price and Quantity are nullable, while Total is required.
 * Nothing in the class computes Total from them, so callers set it. Operator is the only
 * navigation and loads through OperatorId.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "lottery_transactions")]
    public class LotteryTransactions 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    [JsonProperty, Column(Name = "trans_id", DbType = "varchar(45)")]
	    public String TransId {get;set;}
	
	    [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
	    public String OrderId {get;set;}
	
	    [JsonProperty, Column(Name = "station_id", DbType = "varchar(45)")]
	    public String StationId {get;set;}
	
	    /// <summary>
	    /// decimal(10,2) unsigned allows 8 digits before the point and 2 after, up to 99999999.99,
	    /// with no negative values.
	    /// </summary>
	    [JsonProperty, Column(Name = "price", DbType = "decimal(10,2) unsigned")]
	    public Decimal? Price {get;set;}
	
	    /// <summary>
	    /// mediumint unsigned caps the stored quantity at 16777215, even though the property is a
	    /// nullable Int32.
	    /// </summary>
	    [JsonProperty, Column(Name = "quantity", DbType = "mediumint unsigned")]
	    public Int32? Quantity {get;set;}
	
	    [JsonProperty, Column(Name = "total", DbType = "decimal(10,2) unsigned")]
	    public Decimal Total {get;set;}
	
	    [JsonProperty, Column(Name = "shift_id", DbType = "varchar(45)")]
	    public String ShiftId {get;set;}
	
	    [JsonProperty, Column(Name = "transaction_type", DbType = "tinyint")]
	    public SByte? TransactionType {get;set;}
	
	    [JsonProperty, Column(Name = "vendor_id", DbType = "varchar(45)")]
	    public String VendorId {get;set;}
	
	    [JsonProperty, Column(Name = "operator_id", DbType = "varchar(45)")]
	    public String OperatorId {get;set;}
	
	    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
	    public SByte? Status {get;set;}
	
	    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
	    public DateTime CreatedAt {get;set;}
	
	    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
	    public DateTime UpdatedAt {get;set;}
	
	    [JsonProperty, Navigate("OperatorId")]
	    public Users Operator {get;set;}
	
	}
}
