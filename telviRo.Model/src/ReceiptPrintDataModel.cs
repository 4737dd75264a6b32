using telviRo.Entity;
using System.Collections.Generic;
namespace telviRo.Model
{
    /// <summary>
    /// Copies is a short and defaults to 0. No minimum is enforced here.
    /// </summary>
    [System.Serializable]
    public class ReceiptPrintDataModel
    {
        /// <summary>
        /// 是否需要打印GIFT RECEIPTitle
        /// </summary>
        public bool IsGiftReceipt { get; set; }

        /// <summary>
        /// 订单打印预览
        /// </summary>
        public string Preview { get; set; }

        /// <summary>
        /// 订单单据ID
        /// </summary>
        public string OrderBarcode { get; set; }

        /// <summary>
        /// 订单商品ID
        /// </summary>
        public string ItemBarcode { get; set; }

        /// <summary>
        /// 小票打印份数
        /// </summary>
        public short Copies { get; set; }

        /// <summary>
        /// 主交易信息
        /// </summary>
        public Transactions OrderTransaction { get; set; }

        /// <summary>
        /// 主交易信息
        /// </summary>
        public List<Transactions> OrderChanges { get; set; }
    }
}
