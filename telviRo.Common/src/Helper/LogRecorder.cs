/*
 * Appends timestamped lines to one text file per day in a Log folder beside the program.
 */
using System;
using System.IO;

namespace telviRo.Common.Helper
{
    public static class LogRecorder
    {
        private static readonly object locker = new object();

        public static void WriteLog(string message)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            // The lock keeps concurrent callers in this process from writing at once. The folder
            // is created on each call if it is missing.
            lock (locker)
            {
                Directory.CreateDirectory(folder);
                // The file name follows the yyyyMMdd pattern, and each line starts with local time
                // to the millisecond.
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
