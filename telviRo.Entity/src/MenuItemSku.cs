/*
 * Maps one stock-keeping variant of a menu item to the menu_item_sku table through FreeSql
 * attributes, and to JSON through Newtonsoft. Serialization is opt-in, so a new property without
 * [JsonProperty] is silently left out of JSON. The stored columns hold price, cost, stock switches
 * and quantity limits, with 0/1 flags kept as sbyte. Properties marked IsIgnore exist only in
 * memory and JSON. FreeSql fills the Navigate properties from related rows when a query includes
 * them.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
using System.Collections.Generic;
using Pos.Entity;

namespace telviRo.Entity {
    /// <summary>
    /// 菜单sku类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_sku")]
    public class MenuItemSku {

        /// <summary>
        /// id
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// key
        /// </summary>
        [JsonProperty]
        [Column(Name = "key", DbType = "varchar(60)")]
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// 商品id
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        [JsonProperty]
        [Column(Name = "barcode", DbType = "varchar(45)")]
        public string Barcode { get; set; } = string.Empty;

        /// <summary>
        /// sku代码
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_code", DbType = "varchar(45)")]
        public string SkuCode { get; set; } = string.Empty;

        /// <summary>
        /// sku名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_name", DbType = "varchar(45)")]
        public string SkuName { get; set; } = string.Empty;

        /// <summary>
        /// sku价格
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_price")]
        public decimal SkuPrice { get; set; }

        /// <summary>
        /// sku成本
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_cost")]
        public decimal SkuCost { get; set; }

        /// <summary>
        /// 是否启用库存 0 否 1 是
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_stock", DbType = "tinyint")]
        public sbyte IsStock { get; set; }

        /// <summary>
        /// 是否启用售罄 0 否 1 是 库存0自动售罄
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_stock_out", DbType = "tinyint")]
        public sbyte IsStockOut { get; set; }

        /// <summary>
        /// sku库存 启用库存后 的当前数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_stock", DbType = "int")]
        public int SkuStock { get; set; }

        /// <summary>
        /// 最小数量 启用库存后起购数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "min_quantity", DbType = "int")]
        public int MinQuantity { get; set; }

        /// <summary>
        /// 最大数量 启用库存后 最大售出数量
        /// </summary>
        [JsonProperty]
        [Column(Name = "max_quantity", DbType = "int")]
        public int MaxQuantity { get; set; }

        /// <summary>
        /// 排序号 备用字段
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int Sort { get; set; }

        /// <summary>
        /// 状态 0 弃用 1 启用
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte Status { get; set; }

        /// <summary>
        /// Not a table column, so FreeSql neither writes nor reads it. A row loaded from the
        /// database leaves it null until code or incoming JSON sets it.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public List<string> Variants { get; set; }
        /// <summary>
        /// Kept out of the table like Variants, so it stays null unless it is set in memory or
        /// supplied in JSON.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public DateTime? Expired { get; set; }
        /// <summary>
        /// Not stored, so it starts false on every row read from the database and only holds state
        /// set in the process or carried in JSON.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public bool IsChecked { get; set; }

        /// <summary>
        /// An ignored property, not a navigation: FreeSql never fills it from ItemId. It holds a
        /// MenuItems object only when code or JSON supplies one.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public MenuItems MenuItems { get; set; }

        /// <summary>
        /// Many-to-one navigation: when the query includes it, FreeSql matches this row's ItemId
        /// against the primary key of MenuItemExtend.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ItemId))]
        public MenuItemExtend MenuItem { get; set; }

        /// <summary>
        /// One-to-many navigation: loads the MenuItemSkuBarcode rows whose ItemId property equals
        /// this SKU's primary key Id.
        /// </summary>
        [JsonProperty]
        [Navigate("ItemId")]
        public List<MenuItemSkuBarcode> Barcodes { get; set; }
    }
}
