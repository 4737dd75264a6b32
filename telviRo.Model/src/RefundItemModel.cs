/*
 * Refund data models. RefundItem and RefundNote describe single refunded lines with numeric ids,
 * and RefundItemModel carries a whole refund request: order, items, summaries, transactions, print
 * data and payment details. RefundOrderModel wraps RefundItemModel with a lock flag and a summary
 * list.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// Ids here are uint, while RefundItemModel and OrderItemModel use string ids.
    /// </summary>
    [System.Serializable]
    public class RefundItem
    {
        public uint Id { get; set; }

        public sbyte ItemType { get; set; }

        public uint OrderId { get; set; }

        public uint? ItemId { get; set; }

        public uint? SkuId { get; set; }

        public uint? CategoryId { get; set; }

        public decimal Price { get; set; }

        public decimal? SkuCost { get; set; }

        public decimal? Weight { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// Quantity and Total are nullable, so a line may carry only Amount.
        /// </summary>
        public int? Quantity { get; set; }

        public decimal? Total { get; set; }

        /// <summary>
        /// Optional note attached to the line; null means none.
        /// </summary>
        public RefundNote RefundNote { get; set; }
    }

    /// <summary>
    /// IsRestock is an sbyte flag, not a bool.
    /// </summary>
    [System.Serializable]
    public class RefundNote
    {
        public int Id { get; set; }

        public sbyte IsRestock { get; set; }

        public string Note { get; set; }
    }

    /// <summary>
    /// Id is the original order number per its comment, and OrderId is a separate string field.
    /// </summary>
    [System.Serializable]
    public class RefundItemModel
    {
        /// <summary>
        /// 退款原单号
        /// </summary>
        public string Id { get; set; }
        public decimal Adjust { get; set; }
        public decimal Total { get; set; }
        public int Count { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public int Code { get; set; } = 0;

        public OrderListModel Order { get; set; }
        public List<OrderBottleReturn> BottleReturns { get; set; }
        /// <summary>
        /// Items and OrderItemRefunds share one element type, but they are distinct lists and may
        /// differ.
        /// </summary>
        public List<OrderItemRefunds> Items { get; set; }
        public List<OrderItemRefunds> OrderItemRefunds { get; set; }

        /// <summary>
        /// 退款预览
        /// </summary>
        public List<OrderItemRefundSummary> OrderItemRefundSummary { get; set; }
        public List<Transactions> Transactions { get; set; }
        public OrderCreditPrintDataModel OrderCreditPrintData { get; set; }
        public Transactions RefundTransaction { get; set; }
        public ReceiptPrintDataModel ReceiptPrintData { get; set; }

        public string OperatorId { get; set; }
        public string ShiftId { get; set; }
        public string StationId { get; set; }

        public string Notes { get; set; }
        /// <summary>
        /// RefundType is nullable, while IsFullRefund always has a value (default 0).
        /// </summary>
        public sbyte? RefundType { get; set; }
        public sbyte IsFullRefund { get; set; }

        public string OrderId { get; set; }
        public string CustomerId { get; set; }

        /// <summary>
        /// The fields from here down describe the refund payment: processor, type, amounts, card
        /// name and number, result code and references.
        /// </summary>
        public string PaymentProcessor { get; set; }
        public int PaymentType { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal ChangeAmount { get; set; }
        public decimal AvailableCash { get; set; }
        public decimal CreditAmount { get; set; }
        public string CcName { get; set; }
        public string CcNum { get; set; }
        public string FsResultCode { get; set; }
        public string Reference { get; set; }
        public string SubReference { get; set; }
        public string RecordNo { get; set; }
    }

    /// <summary>
    /// Not marked Serializable, unlike RefundItemModel.
    /// </summary>
    public class RefundOrderModel
    {
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool IsLocked { get; set; } = false;
        public RefundItemModel OrderList { get; set; }

        /// <summary>
        /// 退款进度预览 前台数据
        /// </summary>
        public List<OrderItemRefundSummary> RefundSummary { get; set; }
    }
}
