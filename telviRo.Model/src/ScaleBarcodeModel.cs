/*
 * Holds the fields split out of a scale barcode (department, UPC, total, weight, checksum), plus
 * the matched menu item, its taxes and an order model. IsScaleBarcode tells whether the code was a
 * scale barcode.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 秤条码解析结果
    /// </summary>
    public class ScaleBarcodeModel
    {
        public bool IsScaleBarcode { get; set; }
        public string Department { get; set; }
        public string UPC { get; set; }
        public decimal Total { get; set; }
        public decimal Weight { get; set; }
        public string CheckSum { get; set; }
        public MenuItems Item { get; set; }
        public List<SettingTax> Taxes { get; set; }
        public OrderModel OrderModel { get; set; }
    }
}
