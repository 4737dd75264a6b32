/*
 * Numbers the printer kinds, and the print template keys stored in
 * device_printers_templates_modules.key, as two enums nested in one static class.
 */
namespace telviRo.Common.Enum
{
    public static class PrinterEnum
    {
        public enum PrinterType
        {
            /// <summary>
            /// PrinterType and TemplateKey overlap on 1 to 3, so casting LabelPrinter (3) to
            /// TemplateKey gives CreditCardPay; keep the two apart.
            /// </summary>
            ReceiptPrinter = 1,
            KitchenPrinter = 2,
            LabelPrinter = 3
        }

        /// <summary>
        /// device_printers_templates_modules.key
        /// </summary>
        public enum TemplateKey
        {
            Receipt = 1,
            Kitchen = 2,
            CreditCardPay = 3,
            CreditCardReceipt = 4,
            Refund = 5,
            VoidReceipt = 6,
            MergePay = 7,
            OrderCredit = 8,
            BottleReturn = 9,
            GiftCardIssueReceipt = 10,
            EbtBalance = 11,
            ItemLabelPrint = 12,
            CloseShiftReceipt = 13,
            ClosingPeriodStatement = 14,
            CashDrop = 15,
            SafeDrop = 16,
            TicketsOut = 17,
            TimeClockReceipt = 18
        }
    }
}
