/*
 * Maps order_exchange_items, one line per item in an exchange. Each line carries the item's
 * identity, its pricing (price, cost, tax, discount, total and bottle deposit), its flags, and
 * links to the order and to a referenced order. The class has no navigation properties, so related
 * rows have to be queried by OrderId, RefOrderId or ItemId. Money columns without a DbType take
 * FreeSql's default decimal mapping. The timestamps come from server local time, and created_at is
 * excluded from updates.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 换货商品列表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_exchange_items")]
    [System.Serializable]
    public class OrderExchangeItems
    {
        /// <summary>
        /// String primary key of up to 45 characters, marked Snowflake. It is distinct from
        /// ExchangeItemId and ItemId, which are ordinary columns.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Varchar(45) text with no navigation or constraint in this class, so nothing here checks
        /// that it names an existing row.
        /// </summary>
        [JsonProperty]
        [Column(Name = "exchange_item_id", DbType = "varchar(45)")]
        public string ExchangeItemId { get; set; }

        /// <summary>
        /// 工站id
        /// </summary>
        [JsonProperty]
        [Column(Name = "station_id", DbType = "int unsigned")]
        public string StationId { get; set; }

        /// <summary>
        /// 班次id
        /// </summary>
        [JsonProperty]
        [Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }

        /// <summary>
        /// 瓶费
        /// </summary>
        [JsonProperty]
        [Column(Name = "bottle_deposit")]
        public decimal? BottleDeposit { get; set; }

        /// <summary>
        /// 部门id
        /// </summary>
        [JsonProperty]
        [Column(Name = "department_id", DbType = "int unsigned")]
        public string DepartmentId { get; set; }

        /// <summary>
        /// 类目id
        /// </summary>
        [JsonProperty]
        [Column(Name = "category_id", DbType = "varchar(45)")]
        public string CategoryId { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        [JsonProperty]
        [Column(Name = "discount")]
        public decimal Discount { get; set; }

        /// <summary>
        /// Maps to the camelCase column discountValue, unlike the snake_case names around it. It is
        /// text, while Discount is a decimal. JsonProperty gives no name, so the JSON key is the
        /// property name Discountvalue.
        /// </summary>
        [JsonProperty]
        [Column(Name = "discountValue", DbType = "varchar(45)")]
        public string Discountvalue { get; set; }

        /// <summary>
        /// Nullable tinyint read as sbyte, with a range of -128 to 127. An empty column reaches
        /// callers as null, not zero.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_discountable", DbType = "tinyint")]
        public sbyte? IsDiscountable { get; set; }

        /// <summary>
        /// Same nullable sbyte form as IsDiscountable, so code that tests it must handle null as
        /// well as the stored number.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_ebt", DbType = "tinyint")]
        public sbyte? IsEbt { get; set; }

        /// <summary>
        /// Nullable flag like the two above. A lifted comparison such as IsTaxFree == 1 is false
        /// when the value is null.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_tax_free", DbType = "tinyint")]
        public sbyte? IsTaxFree { get; set; }

        /// <summary>
        /// 商品id
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_type", DbType = "int")]
        public int? ItemType { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(145)")]
        public string Name { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        [JsonProperty]
        [Column(Name = "size", DbType = "varchar(45)")]
        public string Size { get; set; }

        /// <summary>
        /// 单位id
        /// </summary>
        [JsonProperty]
        [Column(Name = "unit_id", DbType = "varchar(45)")]
        public string UnitId { get; set; }

        /// <summary>
        /// Ordinary varchar(45) column. Nothing in this class reads or writes a cache; it only
        /// stores the text.
        /// </summary>
        [JsonProperty]
        [Column(Name = "redis_key", DbType = "varchar(45)")]
        public string RedisKey { get; set; }

        /// <summary>
        /// 订单id
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }

        /// <summary>
        /// 退短订单id
        /// </summary>
        [JsonProperty]
        [Column(Name = "ref_order_id", DbType = "varchar(45)")]
        public string RefOrderId { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        [JsonProperty]
        [Column(Name = "price")]
        public decimal Price { get; set; }

        /// <summary>
        /// 成本
        /// </summary>
        [JsonProperty]
        [Column(Name = "cost")]
        public decimal Cost { get; set; }

        /// <summary>
        /// 税收
        /// </summary>
        [JsonProperty]
        [Column(Name = "tax")]
        public decimal Tax { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "quantity", DbType = "int")]
        public int Quantity { get; set; }

        /// <summary>
        /// 商品码
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_code", DbType = "varchar(45)")]
        public string SkuCode { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        [JsonProperty]
        [Column(Name = "barcode", DbType = "varchar(45)")]
        public string Barcode { get; set; }

        /// <summary>
        /// 折扣详情
        /// </summary>
        [JsonProperty]
        [Column(Name = "discount_detail", DbType = "varchar(245)")]
        public string DiscountDetail { get; set; }

        /// <summary>
        /// Nullable int, so a row may have no sort value. The class sets no default.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// 总计
        /// </summary>
        [JsonProperty]
        [Column(Name = "total")]
        public decimal Total { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
