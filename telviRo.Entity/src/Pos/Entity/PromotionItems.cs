/*
 * Maps a promotion_items row that ties a promotion to a menu item and SKU, in the same shape as
 * CouponItems. FreeSql resolves the three navigation properties from the stored ids, and JSON
 * output includes only JsonProperty members.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using telviRo.Entity;

namespace Pos.Entity
{
    /// <summary>
    /// 优惠特价项目表
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "promotion_items")]
    public partial class PromotionItems
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 料理编号
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }

        /// <summary>
        /// 优惠特价 ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "promotion_id", DbType = "varchar(45)")]
        public string PromotionId { get; set; }

        /// <summary>
        /// Sku ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_id", DbType = "varchar(45)")]
        public string SkuId { get; set; }


        /// <summary>
        /// Many-to-one, on ItemId against the MenuItems primary key.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ItemId))]
        public MenuItems MenuItem { get; set; }

        /// <summary>
        /// Many-to-one, on SkuId against the MenuItemSku primary key.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SkuId))]
        public MenuItemSku MenuItemSku { get; set; }

        /// <summary>
        /// Parent promotion, loadable through PromotionId but always left out of JSON, because
        /// JsonIgnore takes precedence over JsonProperty.
        /// </summary>
        [JsonProperty]
        [Newtonsoft.Json.JsonIgnore]
        [Navigate(nameof(PromotionId))]
        public PromotionLists Promotion { get; set; }
    }
}
