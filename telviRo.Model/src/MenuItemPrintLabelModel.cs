/*
 * Print request for a menu item label, implementing IPrintModel. It bundles the item, its SKUs,
 * the price, store information and language data, so the print side gets everything in one object.
 */
using System.Collections.Generic;
using telviRo.Entity;
using telviRo.Model.Interface;

namespace telviRo.Model
{
    [System.Serializable]
    public class MenuItemPrintLabelModel : IPrintModel
    {
        /// <summary>
        /// 0表示打印商品标签 1表示打印白标
        /// </summary>
        public int Code { get; set; } = 0;
        /// <summary>
        /// StationId is a string here, while MenuModel holds it as an int.
        /// </summary>
        public string StationId { get; set; }
        public MenuItems MenuItems { get; set; }
        /// <summary>
        /// Price is kept apart from MenuItems, so the printed value comes from this field.
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// Holds every SKU of the item; MenuItemSku below holds a single one, and both may be set
        /// independently.
        /// </summary>
        public List<MenuItemSku> MenuItemSkus { get; set; }
        public MenuItemSku MenuItemSku { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Rendered preview text, separate from ReceiptPrintData.Preview.
        /// </summary>
        public string Preview { get; set; }
        public StoreInformationModel StoreInformation { get; set; }

        /// <summary>
        /// 订单收据打印数据
        /// </summary>
        public ReceiptPrintDataModel ReceiptPrintData { get; set; }

        /// <summary>
        /// 获取订单债权相关打印数据
        /// </summary>
        public OrderCreditPrintDataModel OrderCreditPrintData { get; set; }

        /// <summary>
        /// 目标打印格式语言
        /// </summary>
        public TemplateLanguageDictionaryModel TemplateLanguageDictionary { get; set; }
    }
}
