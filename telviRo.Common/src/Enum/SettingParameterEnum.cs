/*
 * Names the setting_parameters keys and the Off/On numbers of setting_parameters.status.
 */
namespace telviRo.Common.Enum
{
    public static class SettingParameterEnum
    {
        /// <summary>
        /// setting_parameters.key
        /// </summary>
        public enum ParameterKeys
        {
            /// <summary>
            /// No member has a set number, so they count from 0 in declaration order (IsCdpAccount
            /// 0, PRG_PRINT_DualPrice_Switch 22). Inserting one shifts every later number, and
            /// ToString gives each name exactly as written, case and underscores included.
            /// </summary>
            IsCdpAccount,
            IsCdpForDebit,
            IsItemPriceWithCdp,
            CdpApply,
            TenderTypeForCdp,
            PrintByStandardPrinter,
            IsBarcodeElasticsMatch,
            IsBarcodePluOrUpcMatch,
            Barcode_Match_Switch,
            Elastics_Match_Switch,
            IsShowDualPricing,
            IsPrintAutoBatchReceipt,
            IsDiscountForCash,
            IsAutoLogoutAfterPay,
            IsGroupByItems,
            IsOpenCashDrawerOnComplete,
            IsShowMultipleTax,
            SHOW_TOTAL_SAVED,
            PRG_AccountCDP,
            PRG_IsCdpForDebit,
            PRG_PriceCDP,
            PRG_PRINTER,
            PRG_PRINT_DualPrice_Switch
        }

        /// <summary>
        /// setting_parameters.status
        /// </summary>
        public enum ParameterState
        {
            /// <summary>
            /// Off is 0, which is also the value of an unset ParameterState.
            /// </summary>
            Off = 0,
            On = 1
        }
    }
}
