namespace telviRo.Entity
{
    /// <summary>
    /// order_lists.payment_status
    /// </summary>
    public enum OrderPayMentStatus
    {
        PaymentUnpaid = 0,
        PaymentCashPaid = 1
    }

    /// <summary>
    /// order_lists.payment_status
    /// </summary>
    public static class PaymentStatus
    {
        public const int NoPaidYet = 0;
        public const int Completed = 1;
        public const int Paid = 1;
    }

    /// <summary>
    /// transactions.status
    /// </summary>
    public enum TransactionStatus
    {
        Void = -1,
        Completed = 1,
        Confirmed = 1
    }

    /// <summary>
    /// transactions.tender_type (as telviRo.Repository.Common.TenderType.Type)
    /// </summary>
    public enum TendeyType
    {
        Elect = 2,
        EBT = 3
    }

    /// <summary>
    /// transactions.terminal_tender_type (0: credit, 1: debit)
    /// </summary>
    public enum TerminalCardType
    {
        Visa = 0
    }

    /// <summary>
    /// transactions.terminal_tender_type (0: credit, 1: debit)
    /// </summary>
    public enum CardType
    {
        Debit = 1
    }

    /// <summary>
    /// 是/否, 及 setting_parameters IsItemPriceWithCdp 的策略 0-3
    /// </summary>
    public enum BoolEnum
    {
        No = 0,
        Yes = 1,
        AlteVia = 2,
        AddEbtCdpWithAddCdp = 3
    }

    /// <summary>
    /// setting_parameters ReceiptPrintConfirm
    /// </summary>
    public enum PrintReceiptConfirm
    {
        No = -1,
        Yes = 1
    }

    /// <summary>
    /// setting_parameters IsBarcodeElasticsMatch 的 status
    /// </summary>
    public enum IsBarcodeElasticsMatch
    {
        Open = 1
    }

    /// <summary>
    /// loyalty_credits_logs.type 【1：增加 2：退回 0：减】
    /// </summary>
    public enum LoyaltyType
    {
        CreditAdd = 1
    }

    /// <summary>
    /// order_items.status 1输出/0不显示
    /// </summary>
    public enum OrderItemStatus
    {
        Create = 1,
        Paid = 1
    }
}
