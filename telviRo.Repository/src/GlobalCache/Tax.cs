/*
 * Process-wide static holder for a default tax entry and the tax list, null until assigned.
 */
using telviRo.Entity;
using telviRo.Common.DB;

namespace telviRo.Repository.GlobalCache;

public static class Tax
{
    public static SettingTax DefaultTax { get; set; }
    public static List<SettingTax> Taxes { get; set; }
}
