/*
 * Process-wide flags and settings in static properties, assigned by other code and readable
 * anywhere, with no locking around them.
 */
namespace telviRo.ShareData
{
    public static class SharedCache
    {
        public static bool IsMySQLConnected { get; set; }

        /// <summary>
        /// InitialRepository 完成后由启动程序设置
        /// </summary>
        public static bool IsInited { get; set; }

        /// <summary>
        /// Snowflake 机器号([SYSTEM] MachineId)
        /// </summary>
        public static ulong MachineId { get; set; } = 1;

        public static string PlatformMessageUrl { get; set; }
        public static string PlatformStoreId { get; set; }
        public static string PlatformStoreMid { get; set; }
    }
}
