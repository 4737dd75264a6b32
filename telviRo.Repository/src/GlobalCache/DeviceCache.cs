/*
 * Process-wide static holder for the device printer list, null until assigned.
 */
using telviRo.Entity;
using telviRo.Common.DB;
namespace telviRo.Repository.GlobalCache;

public static class DeviceCache
{
    public static List<DevicePrinters> DevicePrinters { get; set; }
}
