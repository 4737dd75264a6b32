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
        CashPayout = 1,
        SafeDrop = 4
    }
}
