/*
 * Nested enums give names to the integer codes stored in status, payment, transaction, tender,
 * gift card and lottery columns, so code compares those columns against named members instead of
 * bare numbers.
 */
namespace telviRo.Common.Enum
{
    public static class GlobalEnums
    {
        public enum Status
        {
            /// <summary>
            /// Disable is -1, not 0, so a stored 0 matches neither member.
            /// </summary>
            Disable = -1,
            Enable = 1
        }

        public enum PaymentStatus
        {
            NotPaid = 0,
            Complete = 1
        }

        /// <summary>
        /// transactions.trans_type
        /// </summary>
        public enum TransactionType
        {
            Sale = 1,
            Refund = 2
        }

        public enum TenderType
        {
            VirtualPayment = 9
        }

        /// <summary>
        /// gift_card_transactions.type
        /// </summary>
        public enum GiftCardTransactionType
        {
            Sales = 1,
            Redeem = 2
        }

        /// <summary>
        /// lottery_transactions.transaction_type
        /// </summary>
        public enum LotteryTransactionType
        {
            In = 1,
            Out = 2
        }
    }
}
