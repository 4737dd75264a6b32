namespace telviRo.Common
{
    /// <summary>
    /// menu_item_sku 库存状态
    /// </summary>
    public enum StockStatusEnum
    {
        NORMAL = 1
    }

    public enum IsSoldOutEnum
    {
        NOT = 0,
        SOLDOUT = 1
    }

    /// <summary>
    /// board_shift_transactions.type (as ShiftEnums.ShiftTransactionType)
    /// </summary>
    public enum ShiftTransactionType
    {
        /// <summary>
        /// Values must stay equal to ShiftEnums.ShiftTransactionType, which also defines 2 and 3.
        /// </summary>
        CashPayout = 1,
        SafeDrop = 4
    }

    /// <summary>
    /// order_lists.status
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// Draft and Completed are both 1, so a stored 1 matches either, and ToString may give
        /// either name.
        /// </summary>
        Draft = 1,
        Completed = 1
    }

    /// <summary>
    /// order_lists.status (as OrderEnum.OrderStatus)
    /// </summary>
    public enum OrderStatusEnum
    {
        /// <summary>
        /// 1 is also OrderStatus.Completed and OrderEnum.OrderStatus.Paid.
        /// </summary>
        PAID = 1
    }

    /// <summary>
    /// order_lists.is_collected
    /// </summary>
    public enum IsCollected
    {
        NOT = 0
    }

    /// <summary>
    /// order_items.status 1输出/0不显示
    /// </summary>
    public enum OrderItemStatusEnums
    {
        NotConfirmed = 1
    }

    /// <summary>
    /// order_items.item_type
    /// </summary>
    public enum ItemType
    {
        Lottery = 7,
        ScratchOff = 8,
        MoneyOrderFee = 9
    }

    /// <summary>
    /// order_items.is_tax_free: 0 取分类/设置的默认值
    /// </summary>
    public enum ItemModifyScope
    {
        /// <summary>
        /// Shares order_items.is_tax_free with TaxFreeEnums, where 1 is TaxFree. 0 defers to the
        /// category or setting default.
        /// </summary>
        UseDefault = 0
    }

    /// <summary>
    /// order_items.is_tax_free
    /// </summary>
    public enum TaxFreeEnums
    {
        TaxFree = 1
    }

    /// <summary>
    /// lottery_transactions.status
    /// </summary>
    public enum LotteryStatus
    {
        Confirmed = 1
    }

    /// <summary>
    /// transactions.trans_type
    /// </summary>
    public enum TransactionTypeEnums
    {
        Payment = 1
    }

    /// <summary>
    /// setting_parameters IsItemPriceWithCdp (0: 价格不含CDP, 1: 价格含CDP)
    /// </summary>
    public enum CdpType
    {
        ExcludeCdp = 0,
        IncludeCdp = 1
    }

    /// <summary>
    /// 退款方式 (1: 原支付退回, 2: 退为 Credit)
    /// </summary>
    public enum OrderRefundType
    {
        OriginalPayment = 1,
        ToCredit = 2
    }

    public static class LogType
    {
        /// <summary>
        /// loyalty_credits_logs.type 【1：增加 2：退回 0：减】
        /// </summary>
        public enum AccMgmtType
        {
            /// <summary>
            /// Only 2 is named here. Per the column comment, 1 adds and 0 subtracts, so those are
            /// written as plain numbers.
            /// </summary>
            Refund = 2
        }
    }

    /// <summary>
    /// loyalty_points_logs.status, loyalty_credits_logs.status
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// Voided is negative, so the status columns must hold signed values.
        /// </summary>
        Voided = -1,
        Settled = 1
    }

    /// <summary>
    /// ResponseBuilder.Success 的 code
    /// </summary>
    public static class ReplyEnum
    {
        /// <summary>
        /// A const is copied into calling assemblies at build time, so changing it needs those
        /// rebuilt.
        /// </summary>
        public const int Success = 0;
    }

    /// <summary>
    /// transactions.tender_type (as telviRo.Repository.Common.TenderType.Type)
    /// </summary>
    public enum PaymentType
    {
        /// <summary>
        /// Values match TransactionEnum.TransactionTenderType: Credit 2, EbtFood 3, Credits 6,
        /// HouseAccount 13.
        /// </summary>
        CreditCard = 2,
        EBT = 3,
        StoreCredit = 6,
        HouseAccount = 13
    }

    /// <summary>
    /// transactions.tender_type (as telviRo.Repository.Common.TenderType.Type)
    /// </summary>
    public enum OrderPayType
    {
        /// <summary>
        /// EBT is 3 here, in PaymentType, TenderTypeEnum and GeneralEnum.PaymentType alike.
        /// </summary>
        PAY_EBT = 3
    }

    /// <summary>
    /// transactions.tender_type (as telviRo.Repository.Common.TenderType.Type)
    /// </summary>
    public enum TenderTypeEnum
    {
        Ebt = 3
    }

    /// <summary>
    /// 是/否
    /// </summary>
    public enum YesOrNo
    {
        /// <summary>
        /// Same values as WhetherEnumType, but a separate type, so converting between them needs a
        /// cast.
        /// </summary>
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// 是/否
    /// </summary>
    public enum WhetherEnumType
    {
        No = 0,
        Yes = 1
    }

    /// <summary>
    /// order_lists.order_type (as OrderEnum.OrderType)
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// Names that share a value are aliases. A stored 2 equals all three, a stored 3 equals
        /// both house names, and ToString may return any of them.
        /// </summary>
        Giftcard = 2,
        GiftCardReload = 2,
        ConversionOrder = 2,
        HouseAccount = 3,
        HouseDeposit = 3
    }

    /// <summary>
    /// transactions.status (as TransactionEnum.Status)
    /// </summary>
    public enum OrderTransactionStatus
    {
        Success = 1
    }

    /// <summary>
    /// transactions.status (as TransactionEnum.Status)
    /// </summary>
    public enum TransStatusEnum
    {
        Success = 1
    }

    /// <summary>
    /// transactions.trans_type (as TransactionEnum.TransType)
    /// </summary>
    public enum TransTypeEnum
    {
        Sales = 1
    }

    /// <summary>
    /// transactions.terminal_tender_type (as TransactionEnum.TerminalTenderType; -1: 无刷卡)
    /// </summary>
    public enum TerminalTenderTypeEnum
    {
        /// <summary>
        /// -1 means no card was swiped.
        /// </summary>
        Emp = -1,
        InGift = 3
    }

    /// <summary>
    /// gift_card_transactions.status
    /// </summary>
    public enum GiftcardTransactionStatus
    {
        Success = 1
    }

    /// <summary>
    /// gift_card_transactions.type (1: sale, 2: redeem)
    /// </summary>
    public enum GiftcardTransactionType
    {
        /// <summary>
        /// Only 3 is named here. Sale 1 and redeem 2 are in GlobalEnums.GiftCardTransactionType.
        /// </summary>
        Void = 3
    }
}
