/*
 * Integer codes for transaction columns and terminal replies, grouped as nested enums in one
 * static class, so callers write TransactionEnum.TenderType.Cash and the like. Several enums reuse
 * a name with a different number: Debit is 16 in TenderType, 15 in TransactionTenderType and 1 in
 * TerminalTenderType. A stored value must therefore be cast to the enum that matches its column.
 * Where a summary ties an enum to a column, renumbering a member changes the meaning of rows
 * already saved.
 */
namespace telviRo.Common.Enum
{
    public static class TransactionEnum
    {
        /// <summary>
        /// transactions.tender_type (1-14 as telviRo.Repository.Common.TenderType.Type)
        /// </summary>
        public enum TenderType
        {
            Cash = 1,
            CreditCard = 2,
            GiftCard = 4,
            Loyalty = 5,
            LoyaltyCredits = 6,
            /// <summary>
            /// Numbering jumps from 6 to 15 here, so 3 and 7 to 14 have no member. Casting one of
            /// them gives an unnamed value whose ToString is just the number.
            /// </summary>
            Card = 15,
            Debit = 16,
            DebitCard = 17,
            VisaMaster = 18,
            Visa = 19,
            Master = 20,
            Amex = 21,
            LoyaltyPoints = 22,
            Points = 23,
            OrderComplete = 24,
            Pippq = 25,
            EGiftCard = 26,
            StoredValue = 27,
            VirtualWithLoyal = 28
        }

        public enum TransactionTenderType
        {
            Cash = 1,
            Credit = 2,
            EbtFood = 3,
            GiftCard = 4,
            LoyaltyPoints = 5,
            Credits = 6,
            /// <summary>
            /// No member has the value 7 or 11.
            /// </summary>
            Coupon = 8,
            Virtual = 9,
            Third = 10,
            OrderCredit = 12,
            HouseAccount = 13,
            Check = 14,
            Debit = 15,
            ExchangeCredit = 16
        }

        /// <summary>
        /// transactions.trans_type
        /// </summary>
        public enum TransType
        {
            /// <summary>
            /// Payment and Sale share the value 1, so they compare equal and a switch cannot list
            /// both as cases. ToString of 1 yields only one of the two names.
            /// </summary>
            Payment = 1,
            Sale = 1,
            Refund = 2
        }

        public enum TransactionType
        {
            Payment = 1,
            /// <summary>
            /// Refund and Return both equal 2, with the same switch and ToString consequences as in
            /// TransType.
            /// </summary>
            Refund = 2,
            Return = 2,
            Adjust = 6,
            Void = 16
        }

        public enum TransactionStatus
        {
            /// <summary>
            /// This Void is -1 and is unrelated to TransactionType.Void, which is 16.
            /// </summary>
            Void = -1,
            Normal = 1
        }

        /// <summary>
        /// 终端卡类型, transactions.terminal_tender_type (0: credit, 1: debit)
        /// </summary>
        public enum TerminalTenderType
        {
            Credit = 0,
            Debit = 1,
            Ebt = 2,
            Auto = 3
        }

        public enum TerminalTenderType2
        {
            /// <summary>
            /// -1 lies outside the two signature kinds, leaving 0 and 1 for real values.
            /// </summary>
            Invalid = -1,
            CreditSignature = 0,
            DebitSignature = 1
        }

        public enum TerminalTenderTypeName
        {
            /// <summary>
            /// Same numbers as the first three TerminalTenderType members, without Auto.
            /// </summary>
            Credit = 0,
            Debit = 1,
            Ebt = 2
        }

        /// <summary>
        /// 终端应答的 EDC 类型
        /// </summary>
        public enum EDCType
        {
            Credit = 0,
            Debit = 1,
            Ebt = 2,
            Gift = 3,
            Loyalty = 4,
            Cash = 5,
            Check = 6
        }

        public enum TransactionTipsType
        {
            Tips = 1,
            Gratuity = 2
        }

        public enum Status
        {
            Approve = 1
        }

        public enum CreditStatus
        {
            Paying = 0,
            Partial = 1,
            Paid = 2
        }

        public enum GiftCardType
        {
            Recharge = 1,
            Payment = 2
        }

        public enum GiftCardsLogStatus
        {
            Normal = 1
        }

        /// <summary>
        /// loyalty_points_logs.type 【1：增加积分 2：退回积分 0：减积分】
        /// </summary>
        public enum LoyaltyLogType
        {
            Default = 0,
            Add = 1,
            Return = 2
        }

        public enum LoyaltyLogStatus
        {
            Normal = 1
        }
    }
}
