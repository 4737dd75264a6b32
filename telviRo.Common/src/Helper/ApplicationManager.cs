/*
 * Restarts the running program by launching a fresh copy of the same executable with the same
 * arguments, then ending the current process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace telviRo.Common.Helper
{
    /// <summary>
    /// 重启本程序
    /// </summary>
    public class ApplicationManager
    {
        /// <summary>
        /// The single shared instance; the private constructor stops other code from creating more.
        /// </summary>
        public static ApplicationManager Instance { get; } = new ApplicationManager();

        private ApplicationManager()
        {
        }

        public void TriggerRestart()
        {
            var info = new ProcessStartInfo(Environment.ProcessPath);
            // When the process is the dotnet host, the app's assembly path must come first, or the
            // host would start with nothing to run.
            if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet") info.ArgumentList.Add(Assembly.GetEntryAssembly().Location);
            // Element 0 of GetCommandLineArgs is the program path, so only the real arguments are
            // forwarded.
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1)) info.ArgumentList.Add(arg);
            Process.Start(info);
            // Runs only after Start returns, so the new copy already exists when this one exits
            // with code 0.
            Environment.Exit(0);
        }
    }
}
