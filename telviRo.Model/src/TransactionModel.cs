/*
 * Carries one transaction as sent with a payment request. Most fields mirror the Transactions
 * entity by name. It also adds request-only data with no column in Transactions: RedisId,
 * AdjustFeeCdpRate, IsStandAlone, IsForceDuplicate, IsNotRefreshCDP, IsIgnoreStockOut, the raw
 * Signature text and the whole Order.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 支付请求的交易
    /// </summary>
    public class TransactionModel
    {
        public string Id { get; set; }
        public string RedisId { get; set; }
        public string OrderId { get; set; }
        public string RefId { get; set; }
        public string TransRefId { get; set; }
        public string DefinitionId { get; set; }
        public string OrderCreditRefId { get; set; }
        public string ShiftId { get; set; }
        public string StationId { get; set; }
        public string OperatorId { get; set; }
        public string TerminalId { get; set; }
        public sbyte? TransType { get; set; }
        public short? TransactionType { get; set; }
        public short TenderType { get; set; }
        public string TenderName { get; set; }
        public string TenderTypeExtend { get; set; }
        /// <summary>
        /// sbyte? here while Transactions.TerminalTenderType is short?, so values on this side stay
        /// within -128 to 127.
        /// </summary>
        public sbyte? TerminalTenderType { get; set; }
        public decimal Amount { get; set; }
        public decimal Change { get; set; }
        /// <summary>
        /// CDP and SDP have no precision limit here, while the Transactions columns keep five
        /// decimal places.
        /// </summary>
        public decimal CDP { get; set; }
        public decimal SDP { get; set; }
        public decimal Redeem { get; set; }
        public decimal Balance { get; set; }
        public decimal AdjustFeeCdpRate { get; set; }
        public sbyte? Status { get; set; }
        public sbyte IsMergePay { get; set; }
        public sbyte IsLocked { get; set; }
        public sbyte? IsStandAlone { get; set; }
        public sbyte IsForceDuplicate { get; set; }
        /// <summary>
        /// IsNotRefreshCDP is a plain bool that defaults to false, while IsIgnoreStockOut is
        /// nullable and can stay unset.
        /// </summary>
        public bool IsNotRefreshCDP { get; set; }
        public bool? IsIgnoreStockOut { get; set; }
        public string Notes { get; set; }
        public string Card { get; set; }
        public string EbtType { get; set; }
        public string EcrRefNum { get; set; }
        public string OrigRefNum { get; set; }

        /// <summary>
        /// 终端签名数据
        /// </summary>
        public string Signature { get; set; }

        public DeviceTerminals Terminal { get; set; }
        public List<TransactionTips> Tips { get; set; }
        public OrderModel Order { get; set; }
    }
}
