/*
 * Maps the order, order-line, line-tax, promotion and purchase-order tables to classes for the
 * FreeSql ORM, with Newtonsoft.Json attributes so the same objects can be serialized. Each class
 * names its table, and each property names its column and, where given, its database type. Foreign
 * keys are plain varchar(45) string columns. Navigate attributes turn those keys into object and
 * list properties, so one query can load an order together with its lines, taxes, operator,
 * customer, exchanges, refunds and transactions. Only members marked JsonProperty are written to
 * JSON.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using Pos.Entity;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// One row per line on an order. With MemberSerialization.OptIn, only members marked
    /// JsonProperty are serialized, so a property added without that attribute is left out of JSON
    /// even though it is still mapped to a column.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn), Table(Name = "order_items")  ]
    public class OrderItems
    {
        /// <summary>
        /// The primary key is a string of up to 45 characters, not a database-generated integer.
        /// Other tables point at it by value, such as OrderItemTax.OrderItemId.
        /// </summary>
        [JsonProperty, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true), Snowflake]
        public string Id { get; set; }
        [JsonProperty, Column(Name = "bottle_deposit")]
        public decimal? BottleDeposit { get; set; }
        [JsonProperty, Column(Name = "department_id", DbType = "varchar(45)")]
        public string DepartmentId { get; set; }
        [JsonProperty, Column(Name = "category_id", DbType = "varchar(45)")]
        public string CategoryId { get; set; }
        [JsonProperty, Column(Name = "unit_id", DbType = "varchar(45)")]
        public string UnitId { get; set; }
        /// <summary>
        /// Discount and Promotion have no DbType, so FreeSql chooses the decimal column type.
        /// Because both are non-nullable, a new object carries 0 until it is set.
        /// </summary>
        [JsonProperty, Column(Name = "discount")]
        public decimal Discount { get; set; }
        [JsonProperty, Column(Name = "promotion")]
        public decimal Promotion { get; set; }
        /// <summary>
        /// The column name is camel-case and the value is stored as varchar(45) text, not as a
        /// number, so any code that calculates with it must parse it first.
        /// </summary>
        [JsonProperty, Column(Name = "discountValue", DbType = "varchar(45)")]
        public string? Discountvalue { get; set; }
        /// <summary>
        /// Flag columns are tinyint and map to sbyte. IsDiscountable, IsEbt and IsTaxFree are
        /// nullable and can be read back as null. IsDeposit is non-nullable and defaults to 0.
        /// </summary>
        [JsonProperty, Column(Name = "is_discountable", DbType = "tinyint")]
        public sbyte? IsDiscountable { get; set; }
        [JsonProperty, Column(Name = "is_ebt", DbType = "tinyint")]
        public sbyte? IsEbt { get; set; }
        [JsonProperty, Column(Name = "is_tax_free", DbType = "tinyint")]
        public sbyte? IsTaxFree { get; set; }
        [JsonProperty, Column(Name = "is_deposit", DbType = "tinyint")]
        public sbyte IsDeposit { get; set; }
        [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
        public string? ItemId { get; set; }
        [JsonProperty, Column(Name = "brand_id", DbType = "varchar(45)")]
        public string BrandId { get; set; }
        [JsonProperty, Column(Name = "item_type", DbType = "int")]
        public int? ItemType { get; set; }
        [JsonProperty, Column(Name = "name", DbType = "varchar(145)")]
        public string? Name { get; set; }
        [JsonProperty, Column(Name = "size", DbType = "varchar(45)")]
        public string? Size { get; set; }
        [JsonProperty, Column(Name = "redis_key", DbType = "varchar(45)")]
        public string? RedisKey { get; set; }
        /// <summary>
        /// The key that the Order navigation below follows, and that OrderLists.Items matches
        /// against the order's Id.
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
        public string? OrderId { get; set; }
        [JsonProperty, Column(Name = "price")]
        public decimal Price { get; set; }
        [JsonProperty, Column(Name = "cost")]
        public decimal Cost { get; set; }
        [JsonProperty, Column(Name = "tax")]
        public decimal Tax { get; set; }
        [JsonProperty, Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }
        [JsonProperty, Column(Name = "sku_code", DbType = "varchar(45)")]
        public string? SkuCode { get; set; }
        [JsonProperty, Column(Name = "barcode", DbType = "varchar(45)")]
        public string? Barcode { get; set; }
        [JsonProperty, Column(Name = "discount_detail", DbType = "varchar(245)")]
        public string? DiscountDetail { get; set; }
        [JsonProperty, Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }
        [JsonProperty, Column(Name = "cdp")]
        public decimal CDP { get; set; }
        [JsonProperty, Column(Name = "weight")]
        public decimal Weight { get; set; }
        [JsonProperty, Column(Name = "weight_unit", DbType = "varchar(25)")]
        public string WeightUnit { get; set; }
        [JsonProperty, Column(Name = "total")]
        public decimal Total { get; set; }
        [JsonProperty, Column(Name = "notes")]
        public string Notes { get; set; }
        /// <summary>
        /// ServerTime makes FreeSql fill the column with the database server's local time.
        /// CanUpdate = false keeps the column out of UPDATE statements, so the creation time
        /// written on insert is kept on later saves.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable here, while OrderLists.UpdatedAt is non-nullable, so code that handles both
        /// types must allow for null on this one.
        /// </summary>
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many: loads every OrderItemTax whose OrderItemId equals this line's Id.
        /// </summary>
        [JsonProperty, Navigate("OrderItemId")]
        public List<OrderItemTax> OrderItemTaxes { get; set; }

        /// <summary>
        /// Many-to-one: the OrderLists row whose primary key equals this line's OrderId.
        /// </summary>
        [JsonProperty,Navigate("OrderId")]
        public OrderLists Order { get; set; }

        /// <summary>
        /// Many-to-one through UnitId to the MenuItemUnit row with that key.
        /// </summary>
        [JsonProperty, Navigate("UnitId")]
        public MenuItemUnit Unit { get; set; }
    }

    /// <summary>
    /// Tax rows for order lines. Each row holds the order's id, the order line's id and the item's
    /// id, so the rows can be queried by any of the three without a join.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn), Table(Name = "order_item_taxes")]
    public class OrderItemTax
    {
        [JsonProperty, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true), Snowflake]
        public string Id { get; set; }
        [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }
        [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }
        [JsonProperty, Column(Name = "order_item_id", DbType = "varchar(45)")]
        public string OrderItemId { get; set; }
        /// <summary>
        /// Tax and Value are separate decimals with no DbType set. The mapping does not relate one
        /// to the other.
        /// </summary>
        [JsonProperty, Column(Name = "tax")]
        public decimal Tax { get; set; }
        [JsonProperty, Column(Name = "value")]
        public decimal Value { get; set; }
        [JsonProperty, Column(Name = "tax_id", DbType = "varchar(45)")]
        public string TaxId { get; set; }

    }

    /// <summary>
    /// Order header. Its Id is the key that OrderItems.OrderId and most of the navigation lists
    /// below match against.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn), Table(Name = "order_lists")]
    public class OrderLists
    {
        [JsonProperty, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true), Snowflake]
        public string Id { get; set; }
        [JsonProperty, Column(Name = "customer_id", DbType = "varchar(45)")]
        public string CustomerId { get; set; }
        [JsonProperty, Column(Name = "item_discount")]
        public decimal ItemDiscount { get; set; }
        [JsonProperty, Column(Name = "redis_key", DbType = "varchar(45)")]
        public string RedisKey { get; set; }
        [JsonProperty, Column(Name = "notes")]
        public string Notes { get; set; }
        [JsonProperty, Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }
        [JsonProperty, Column(Name = "order_discount")]
        public decimal OrderDiscount { get; set; }
        [JsonProperty, Column(Name = "loyalty_discount")]
        public decimal LoyaltyDiscount { get; set; }
        /// <summary>
        /// order_type is smallint and maps to short. The status-style columns below are tinyint and
        /// map to sbyte, so values must fit in -128..127.
        /// </summary>
        [JsonProperty, Column(Name = "order_type", DbType = "smallint")]
        public short OrderType { get; set; }
        [JsonProperty, Column(Name = "payment_status", DbType = "tinyint")]
        public sbyte PaymentStatus { get; set; }
        [JsonProperty, Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }
        [JsonProperty, Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }
        [JsonProperty, Column(Name = "merchant_id", DbType = "varchar(45)")]
        public string MerchantId { get; set; }
        /// <summary>
        /// Status is nullable on the order but non-nullable on OrderItems. Comparisons must allow
        /// for null here.
        /// </summary>
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
        [JsonProperty, Column(Name = "subtotal")]
        public decimal Subtotal { get; set; }
        [JsonProperty, Column(Name = "tax")]
        public decimal Tax { get; set; }
        [JsonProperty, Column(Name = "adjust_fee")]
        public decimal AdjustFee { get; set; }
        /// <summary>
        /// int unsigned maps to uint, so the value runs from 0 to 4294967295 and cannot be
        /// negative. Subtracting past zero in C# wraps around unless the code runs in a checked
        /// context.
        /// </summary>
        [JsonProperty, Column(Name = "ticket_num", DbType = "int unsigned")]
        public uint TicketNum { get; set; }
        [JsonProperty, Column(Name = "cdp")]
        public decimal CDP { get; set; }
        [JsonProperty, Column(Name = "sdp")]
        public decimal SDP { get; set; }
        [JsonProperty, Column(Name = "total")]
        public decimal Total { get; set; }
        [JsonProperty, Column(Name = "total_paid")]
        public decimal TotalPaid { get; set; }
        /// <summary>
        /// The hold, tax-free, collected, refund and exchange markers are non-nullable tinyint
        /// columns. A newly built order has all of them at 0 until they are assigned.
        /// </summary>
        [JsonProperty, Column(Name = "is_hold_payment", DbType = "tinyint")]
        public sbyte IsHoldPayment { get; set; }
        [JsonProperty, Column(Name = "is_tax_free", DbType = "tinyint")]
        public sbyte IsTaxFree { get; set; }
        [JsonProperty, Column(Name = "is_collected", DbType = "tinyint")]
        public sbyte IsCollected { get; set; }
        /// <summary>
        /// A plain string column that also serves as the key for the HouseAccountMember navigation
        /// further down.
        /// </summary>
        [JsonProperty, Column(Name = "house_account", DbType = "varchar(45)")]
        public string HouseAccount { get; set; }
        [JsonProperty, Column(Name = "has_refund", DbType = "tinyint")]
        public sbyte HasRefund { get; set; }
        [JsonProperty, Column(Name = "has_exchange", DbType = "tinyint")]
        public sbyte HasExchange { get; set; }
        /// <summary>
        /// A separate order_id column on the order row itself. The navigations below labelled
        /// OrderId match the child tables' OrderId against this row's Id, not against this column.
        /// </summary>
        [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }
        [JsonProperty, Column(Name = "bill_payer", DbType = "varchar(45)")]
        public string BillPayer { get; set; }
        [JsonProperty, Column(Name = "integrated_amt")]
        public decimal IntegratedAmt { get; set; }
        /// <summary>
        /// Same pattern as OrderItems.CreatedAt: the server time is set on insert and left out of
        /// updates.
        /// </summary>
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// IsIgnore keeps this property out of every SQL statement, so nothing is read from or
        /// written to the database for it. Because it still has JsonProperty, it is serialized
        /// whenever it holds a value.
        /// </summary>
        [JsonProperty, Column(IsIgnore = true)]
        public string OperatorName { get; set; }

        /// <summary>每购物车内容</summary>
        [JsonProperty, Navigate("OrderId")]
        public List<OrderItems> Items{ get; set; }

        /// <summary>换货每购物车内容</summary>
        [JsonProperty, Navigate("RefOrderId")]
        public List<OrderExchangeItems> ExchangeItems { get; set; }

        /// <summary>换货订单对应原始订单每购物车内容</summary>
        [JsonProperty, Navigate("OrderId")]
        public List<OrderExchangeItems> OrderWithExchangeItems { get; set; }

        /// <summary>退货总表</summary>
        [JsonProperty, Navigate("OrderId")]
        public List<OrderItemRefundSummary> RefundSummary { get; set; }

        /// <summary>订单操作用户</summary>
        [JsonProperty, Navigate("OperatorId")]
        public Users Operator { get; set; }

        /// <summary>抽奖记录</summary>
        [JsonProperty, Navigate("OrderId")]
        public List<LotteryTransactions> Lotteries { get; set; }

        /// <summary>订单的交易记录</summary>
        [JsonProperty,Navigate("OrderId")]
        public List<Transactions> TransactionList { get; set; }

        /// <summary>每购物车Tax记录</summary>
        [JsonProperty, Navigate("Id", TempPrimary = "OrderId")]
        public OrderItemTax ItemTax { get; set; }

        /// <summary>
        /// Follows the HouseAccount string column to a HouseAccountMember. When HouseAccount is
        /// null or empty, no member is loaded.
        /// </summary>
        [JsonProperty, Navigate("HouseAccount")]
        public HouseAccountMember HouseAccountMember { get; set; }

        /// <summary>
        /// Many-to-one from CustomerId to a LoyaltyCustomers row.
        /// </summary>
        [JsonProperty, Navigate("CustomerId")]
        public LoyaltyCustomers Customer { get; set; }
    }
    /// <summary>
    /// Promotion definitions. The promotion's type is kept as the string key of a PromotionTypes
    /// row. Its period and rule are stored as free text, and parsing that text is left to the code
    /// that uses it.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn), Table(Name = "promotion_lists")]
    public class PromotionLists
    {
        [JsonProperty, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true), Snowflake]
        public string Id { get; set; }
        [JsonProperty, Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }
        [JsonProperty, Column(Name = "type", DbType = "varchar(45)")]
        public string Type { get; set; }
        [JsonProperty, Column(Name = "extra_type", DbType = "tinyint")]
        public sbyte ExtraType { get; set; }
        /// <summary>
        /// Both dates use datetime, not timestamp, have no ServerTime, and are nullable, so a
        /// promotion can be saved without a start or an expiry.
        /// </summary>
        [JsonProperty, Column(Name = "expired_date", DbType = "datetime")]
        public DateTime? ExpiredDate { get; set; }
        [JsonProperty, Column(Name = "start_date", DbType = "datetime")]
        public DateTime? StartDate { get; set; }
        [JsonProperty, Column(Name = "period", DbType = "text")]
        public string? Period { get; set; }
        /// <summary>
        /// The property name differs from the column name "rule". Queries written in raw SQL must
        /// use the column name.
        /// </summary>
        [JsonProperty, Column(Name = "rule", DbType = "text")]
        public string? RuleDetail { get; set; }
        [JsonProperty, Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Many-to-one: Type is matched to PromotionTypes.Id, so Type must hold that row's Id
        /// rather than its Title or Key.
        /// </summary>
        [JsonProperty, Navigate("Type")]
        public PromotionTypes PromotionType { get; set; }
        /// <summary>
        /// One-to-many: every PromotionItems row whose PromotionId equals this promotion's Id.
        /// </summary>
        [JsonProperty, Navigate("PromotionId")]
        public List<PromotionItems> PromotionItem { get; set; }

    }

    /// <summary>
    /// Lookup table for promotion types, referenced by PromotionLists.Type through its Id.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn), Table(Name = "promotion_types")]
    public class PromotionTypes
    {
        [JsonProperty, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true), Snowflake]
        public string Id { get; set; }
        [JsonProperty, Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }
        [JsonProperty, Column(Name = "key", DbType = "varchar(45)")]
        public string Key { get; set; }
    }

    /// <summary>
    /// Lines of a purchase order. Unlike OrderItems, these lines keep the item name, size, unit and
    /// sku as copied text, and they have no navigation back to an order.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn), Table(Name = "purchase_order_items")]
    public class PurchaseOrderItems
    {
        [JsonProperty, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true), Snowflake]
        public string Id { get; set; }
        [JsonProperty, Column(Name = "description", DbType = "varchar(245)")]
        public string Description { get; set; }
        [JsonProperty, Column(Name = "sid", DbType = "varchar(45)")]
        public string SId { get; set; }
        [JsonProperty, Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }
        [JsonProperty, Column(Name = "item_name", DbType = "varchar(245)")]
        public string ItemName { get; set; }
        [JsonProperty, Column(Name = "size", DbType = "varchar(45)")]
        public string Size { get; set; }
        [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }
        [JsonProperty, Column(Name = "plu", DbType = "varchar(100)")]
        public string Plu { get; set; }
        [JsonProperty, Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }
        /// <summary>
        /// ConfirmQuantity is kept beside the ordered Quantity in its own column. Both are
        /// non-nullable ints that start at 0.
        /// </summary>
        [JsonProperty, Column(Name = "confirm_quantity", DbType = "int")]
        public int ConfirmQuantity { get; set; }
        [JsonProperty, Column(Name = "cost")]
        public decimal Cost { get; set; }
        [JsonProperty, Column(Name = "price")]
        public decimal Price { get; set; }
        [JsonProperty, Column(Name = "unit", DbType = "varchar(45)")]
        public string Unit { get; set; }
        [JsonProperty, Column(Name = "sku", DbType = "varchar(100)")]
        public string Sku { get; set; }
        [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
        /// <summary>
        /// TempPrimary = "ItemId" makes FreeSql match MenuItemUnit.ItemId against this line's
        /// ItemId instead of its primary key Id. Every unit of the same item is loaded, and lines
        /// that share an ItemId get the same units.
        /// </summary>
        [JsonProperty,Navigate("ItemId", TempPrimary = "ItemId")]
        public List<MenuItemUnit> Units { get; set; }
    }
}
