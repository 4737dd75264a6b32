using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// category相关实体集
    /// </summary>
    [System.Serializable]
    public class MenuItemCombineModel
    {
        /// <summary>
        /// productSKU
        /// </summary>
        public List<MenuItemSku> Sku { get; set; }

        /// <summary>
        /// 有实物时的供货商
        /// </summary>
        public List<MenuItemSupplier> Suppliers { get; set; }

        /// <summary>
        /// 商品税
        /// </summary>
        public List<MenuItemToTax> Tax { get; set; }

        /// <summary>
        /// 商品打印机
        /// </summary>
        public List<MenuItemToPrinters> Printers { get; set; }

        /// <summary>
        /// 商品分类关联
        /// </summary>
        public List<MenuCategoriesToItems> Categories { get; set; }

        /// <summary>
        /// product
        /// </summary>
        public MenuItems Item { get; set; }
    }
}
