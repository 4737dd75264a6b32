using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using telviRo.Entity;

namespace Pos.Entity
{
    /// <summary>
    /// 料理项目SKU条码表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "menu_item_sku_barcode")]
    public partial class MenuItemSkuBarcode
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 料理条码
        /// </summary>
        [JsonProperty]
        [Column(Name = "barcode", DbType = "varchar(45)")]
        public string Barcode { get; set; }

        /// <summary>
        /// 料理ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }

        /// <summary>
        /// SKU ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_id", DbType = "varchar(45)")]
        public string SkuId { get; set; }
    }
}
