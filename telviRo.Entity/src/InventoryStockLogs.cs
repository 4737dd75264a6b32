/*
 * Records one stock movement for a menu item and its SKU in inventory_stock_logs, with cost,
 * price, quantity, sold quantity and tinyint flags. FreeSql resolves three navigation properties,
 * Operator, Item and Sku, from OperatorId, ItemId and SkuId. Because they carry JsonProperty, they
 * are serialized as well when loaded.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
namespace telviRo.Entity
{
	
	[Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "inventory_stock_logs")]
    public class InventoryStockLogs 
	{
	    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
	    public String Id {get;set;}
	
	    /// <summary>
	    /// No DbType is given, so the decimal column type comes from FreeSql's default mapping.
	    /// </summary>
	    [JsonProperty, Column(Name = "cost")]
	    public Decimal Cost {get;set;}
	
	    [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
	    public String ItemId {get;set;}
	
	    [JsonProperty, Column(Name = "price")]
	    public Decimal Price {get;set;}
	
	    [JsonProperty, Column(Name = "quantity", DbType = "int")]
	    public Int32 Quantity {get;set;}
	
	    [JsonProperty, Column(Name = "sold_quantity", DbType = "int")]
	    public Int32 SoldQuantity {get;set;}
	
	    [JsonProperty, Column(Name = "sku_id", DbType = "varchar(45)")]
	    public String SkuId {get;set;}
	
	    [JsonProperty, Column(Name = "operator_id", DbType = "varchar(45)")]
	    public String OperatorId {get;set;}
	
	    /// <summary>
	    /// Type, IsChecked, IsSoldOut and Status are signed bytes stored as tinyint, so their
	    /// values must stay within -128 to 127.
	    /// </summary>
	    [JsonProperty, Column(Name = "type", DbType = "tinyint")]
	    public SByte Type {get;set;}
	
	    [JsonProperty, Column(Name = "expired", DbType = "timestamp")]
	    public DateTime? Expired {get;set;}
	
	    [JsonProperty, Column(Name = "is_checked", DbType = "tinyint")]
	    public SByte IsChecked {get;set;}
	
	    [JsonProperty, Column(Name = "is_sold_out", DbType = "tinyint")]
	    public SByte IsSoldOut {get;set;}
	
	    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
	    public SByte Status {get;set;}
	
	    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
	    public DateTime CreatedAt {get;set;}
	
	    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
	    public DateTime? UpdatedAt {get;set;}
	
	    /// <summary>
	    /// Navigate names the foreign-key property on this class. The property is not virtual, so
	    /// the Users row is filled only when a query includes it.
	    /// </summary>
	    [JsonProperty, Navigate("OperatorId")]
	    public Users Operator {get;set;}
	
	    [JsonProperty, Navigate("ItemId")]
	    public MenuItems Item {get;set;}
	
	    [JsonProperty, Navigate("SkuId")]
	    public MenuItemSku Sku {get;set;}
	
	}
}
