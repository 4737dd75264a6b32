/*
 * Contract for models that carry both receipt and order-credit print data, each readable and
 * settable.
 */
namespace telviRo.Model.Interface
{
    /// <summary>
    /// 可打印的数据(收据条码, 退货单条码)
    /// </summary>
    public interface IPrintModel
    {
        ReceiptPrintDataModel ReceiptPrintData { get; set; }
        OrderCreditPrintDataModel OrderCreditPrintData { get; set; }
    }
}
