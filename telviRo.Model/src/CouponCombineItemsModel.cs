/*
 * Serializable pairing of one item id with the SKU strings chosen for it.
 */
using System.Collections.Generic;

namespace telviRo.Model
{
    [System.Serializable]
    public class CouponCombineItemsModel
    {
        public string ItemId { get; set; }
        public List<string> Skus { get; set; }
    }
}
