/*
 * Groups order, payment, lottery, shift, gift card, loyalty, tender, item and promotion codes as
 * enums nested in static classes, so one member name can appear in several classes with different
 * numbers. Some members share a number and act as aliases, and CommonEnums repeats some of these
 * values under other names.
 */
namespace telviRo.Common.Enum
{
    public static class StatusEnum
    {
        public enum ConfigStatus
        {
            No = 0,
            Yes = 1
        }
    }

    public static class OrderEnum
    {
        public enum Status
        {
            /// <summary>
            /// Finished and Completed are both 1, so either name matches the same rows;
            /// Enum.ToString on 1 may return either name, so code must not compare the name text.
            /// </summary>
            Removed = -1,
            Finished = 1,
            Completed = 1
        }

        public enum OrderStatus
        {
            Paid = 1
        }

        public enum PaymentStatus
        {
            /// <summary>
            /// Unpaid and NotPaid are both 0, which is also default(PaymentStatus), so an unset
            /// field reads as unpaid.
            /// </summary>
            Unpaid = 0,
            NotPaid = 0,
            Paid = 1
        }

        public enum OrderType
        {
            Giftcard = 2,
            HouseAccount = 3
        }
    }

    public static class LottoEnum
    {
        public enum TransactionType
        {
            SALES = 1,
            REFUND = 2
        }
    }

    public static class ShiftEnums
    {
        /// <summary>
        /// board_shift_transactions.type
        /// </summary>
        public enum ShiftTransactionType
        {
            /// <summary>
            /// These match CommonEnums.ShiftTransactionType, where 1 is CashPayout and 4 is
            /// SafeDrop.
            /// </summary>
            Payout = 1,
            CashIn = 2,
            CashOut = 3,
            SafeDrop = 4
        }
    }

    public static class GiftcardEnum
    {
        public enum CardBehaviorType
        {
            Use = 1
        }

        public enum CardBehaviorStatus
        {
            Completed = 1
        }

        public enum GiftcardLogsType
        {
            RELOAD = 1
        }

        public enum GiftcardLogsStatus
        {
            FINISHED = 1
        }
    }

    public static class GeneralEnum
    {
        public enum OrderType
        {
            GIFTCARD = 2,
            HOUSE_ACCOUNT = 3
        }

        public enum PaymentType
        {
            EBT = 3
        }
    }

    public static class TransactionEnums
    {
        public enum TransactionType
        {
            /// <summary>
            /// TransactionType.Void is 16 and StatusCode.Void is -1: the same name in two enums
            /// with different numbers, so using the wrong one compares against the wrong value.
            /// </summary>
            Void = 16
        }

        public enum StatusCode
        {
            Void = -1
        }
    }

    public static class LoyaltyEnum
    {
        public enum PromotionType
        {
            DISCOUNT = 1,
            POINT = 2,
            TAX_FREE = 3
        }
    }

    public static class PaymentEnum
    {
        public enum TenderType
        {
            CASH = 1,
            CREDIT = 2,
            DEBIT = 15
        }
    }

    public static class ItemEnum
    {
        public enum ItemType
        {
            NORMAL = 0,
            WEIGHT = 1,
            CUSTOM = 2,
            SALE_DISCOUNT = 3,
            LIMIT_DISCOUNT = 4
        }
    }

    public static class PromotionEnum
    {
        public enum PromotionType
        {
            PROMOTION = 1,
            DEALS = 2
        }

        public enum PromotionRule
        {
            FIXED_PRICE = 1,
            FIXED_PERCENTAGE = 2,
            LAST_ITEM_DISCOUNT = 3
        }
    }
}
