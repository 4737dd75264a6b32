/*
 * Process-wide static store for setting parameters and values taken from them, shared by every
 * caller in the process. The sbyte flags and CdpRate start at 0 and RedisOrderSaveDays starts at
 * 31. Parameters and PrintByStandardPrinter stay null until assigned. Pay in the house-account
 * repository reads Parameters to find the ReceiptPrintConfirm entry.
 */
using telviRo.Entity;
using telviRo.Common.DB;
using telviRo.Common.Helper;

namespace telviRo.Repository.GlobalCache;

public static class ParameterCache
{
    public static List<SettingParameters> Parameters { get; set; }
    public static sbyte IsItemPriceWithCdp {get;set;}
    public static sbyte IsCdpAccount {get;set;}
    public static sbyte IsCdpForDebit {get;set;}
    public static sbyte IsBarcodeElasticsMatch {get;set;}
    public static sbyte IsBarcodePluOrUpcMatch {get;set;}
    public static sbyte IsShowDualPricing {get;set;}
    public static sbyte IsPrintAutoBatchReceipt {get;set;}
    public static sbyte IsDiscountForCash {get;set;}
    public static sbyte IsAutoLogoutAfterPay {get;set;}
    public static sbyte IsGroupByItems {get;set;}
    public static sbyte IsOpenCashDrawerOnComplete { get; set; }
    public static sbyte IsShowMultipleTax { get; set; }
    public static int RedisOrderSaveDays { get; set; } = 31;
    public static SettingParameters PrintByStandardPrinter { get; set; }
    public static decimal CdpRate { get; set; }
}
