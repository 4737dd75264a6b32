/*
 * Maps a coupon_items row that ties a coupon to a menu item and one of its SKUs. Only members
 * marked JsonProperty are serialized. FreeSql fills the three navigation properties from the
 * stored ids.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using telviRo.Entity;

namespace telviRo.Entity
{
    /// <summary>
    /// 优惠券料理表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "coupon_items")]
    public partial class CouponItems
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 优惠券ID
        /// </summary>
        [JsonProperty]
        [Column(Name = "coupon_id", DbType = "varchar(45)")]
        public string CouponId { get; set; }

        /// <summary>
        /// 料理ID(我们占时只有一个料理）
        /// </summary>
        [JsonProperty]
        [Column(Name = "item_id", DbType = "varchar(45)")]
        public string ItemId { get; set; }

        /// <summary>
        /// 料理SkuId
        /// </summary>
        [JsonProperty]
        [Column(Name = "sku_id", DbType = "varchar(45)")]
        public string SkuId { get; set; }

        /// <summary>
        /// Many-to-one: FreeSql loads the MenuItems row whose primary key equals ItemId when a
        /// query includes it.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(ItemId))]
        public MenuItems MenuItem { get; set; }

        /// <summary>
        /// Resolved the same way, from SkuId against the MenuItemSku primary key.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(SkuId))]
        public MenuItemSku MenuItemSku { get; set; }

        /// <summary>
        /// Back-reference to the parent coupon. JsonIgnore overrides JsonProperty, so this property
        /// never serializes, and a coupon's items do not write the coupon again.
        /// </summary>
        [JsonProperty]
        [Newtonsoft.Json.JsonIgnore]
        [Navigate(nameof(CouponId))]
        public CouponLists Coupon { get; set; }
    }
}
