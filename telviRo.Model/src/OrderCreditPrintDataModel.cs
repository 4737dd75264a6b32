/*
 * Serializable print data for an order credit: barcode text and image, balance and amount paid.
 */
using telviRo.Entity;

namespace telviRo.Model
{
    [System.Serializable]
    public class OrderCreditPrintDataModel
    {
        /// <summary>
        /// 订单债权标识
        /// </summary>
        public string OrderCreditBarcode { get; set; }

        /// <summary>
        /// 订单债权标识图片
        /// </summary>
        public string BarcodeIMG { get; set; }

        /// <summary>
        /// 订单债权余额
        /// </summary>
        public decimal OrderCreditBalance { get; set; }

        /// <summary>
        /// 订单债权当前已支付
        /// </summary>
        public decimal OrderCreditPaid { get; set; }

        /// <summary>
        /// Nullable, so a credit with no expiry is represented by null.
        /// </summary>
        public System.DateTime? OrderCreditExpireDate { get; set; }
    }
}
