/*
 * Process-wide settings holder; MainForm sets Log from the INI file during startup.
 */
namespace AppClientWinform
{
    public static class GlobalCache
    {
        public static SystemSetting SystemSetting { get; } = new SystemSetting();
    }

    public class SystemSetting
    {
        public bool Log { get; set; }
    }
}
