/*
 * Takes the Pay and Void numbers from TransactionEnum.TransactionType, so both enums always hold
 * equal values.
 */
using telviRo.Common.Enum;

namespace telviRo.Common.DB
{
    /// <summary>
    /// transactions.trans_type (as TransactionEnum.TransactionType)
    /// </summary>
    public enum TransactionType
    {
        Pay = (int)TransactionEnum.TransactionType.Payment,
        Void = (int)TransactionEnum.TransactionType.Void
    }
}
