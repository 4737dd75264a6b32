/*
 * Small stateless utilities. They cover random codes, hour and day sequences, file-type detection
 * from base64 headers, parsing numbers and percentages from text, and a TCP reachability check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace telviRo.Common.Helper
{
    public static class HelperFunctions
    {
        private const string RandomChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static string GenerateRandomString(int length)
        {
            var chars = new char[length];
            // RandomNumberGenerator picks a uniform index into RandomChars for each position. A
            // length of 0 gives an empty string; a negative length throws at the array allocation.
            for (int i = 0; i < length; i++) chars[i] = RandomChars[RandomNumberGenerator.GetInt32(RandomChars.Length)];
            return new string(chars);
        }

        /// <summary>
        /// 今天的 24 个整点
        /// </summary>
        public static List<DateTime> GetDaily24Hours()
        {
            // Local midnight today plus 0 through 23 hours.
            return Enumerable.Range(0, 24).Select(h => DateTime.Today.AddHours(h)).ToList();
        }

        /// <summary>
        /// 从开始日期到结束日期(含)的每一天
        /// </summary>
        public static IEnumerable<DateTime> GetDateRange(DateTime start, DateTime end)
        {
            // Time parts are dropped and both ends are included. A start after the end yields
            // nothing, and the sequence is produced lazily.
            for (var day = start.Date; day <= end.Date; day = day.AddDays(1)) yield return day;
        }

        /// <summary>
        /// Base64 文件内容的扩展名(".png" 等)
        /// </summary>
        public static string GetFileExtension(string base64)
        {
            // Decodes at most the first 16 base64 characters, cut down to a multiple of 4 so the
            // chunk is valid. 16 characters give 12 bytes, enough for the check at bytes 8 to 11;
            // a 10-character input uses 8 characters, which give 6 bytes. Fewer than 4 characters
            // decode to nothing and fall through to ".bin".
            var head = Convert.FromBase64String(base64.Substring(0, Math.Min(base64.Length, 16) / 4 * 4));
            if (head.Length >= 4 && head[0] == 0x89 && head[1] == 0x50 && head[2] == 0x4E && head[3] == 0x47) return ".png";
            if (head.Length >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF) return ".jpg";
            if (head.Length >= 3 && head[0] == 0x47 && head[1] == 0x49 && head[2] == 0x46) return ".gif";
            if (head.Length >= 2 && head[0] == 0x42 && head[1] == 0x4D) return ".bmp";
            if (head.Length >= 4 && head[0] == 0x25 && head[1] == 0x50 && head[2] == 0x44 && head[3] == 0x46) return ".pdf";
            // Only bytes 8 to 11 are compared here; bytes 0 to 3 are not checked.
            if (head.Length >= 12 && head[8] == 0x57 && head[9] == 0x45 && head[10] == 0x42 && head[11] == 0x50) return ".webp";
            return ".bin";
        }

        public static bool IsPercentage(string value)
        {
            // Only a trailing % counts, after trimming, so "abc%" is also true.
            return !string.IsNullOrEmpty(value) && value.Trim().EndsWith("%");
        }

        /// <summary>
        /// 去掉符号后的数值, "3.5%" =&gt; 3.5
        /// </summary>
        public static decimal GetNum(string value, char symbol)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            // A failed parse leaves num at 0, so bad text reads as 0 instead of throwing.
            // Invariant culture makes "." the decimal point and "," a thousands separator, so
            // "1,234.5" gives 1234.5.
            decimal.TryParse(value.Replace(symbol.ToString(), "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal num);
            return num;
        }

        /// <summary>
        /// 百分数的比率, "3.5%" =&gt; 0.035
        /// </summary>
        public static decimal GetNumPercentage(string value, char symbol = '%')
        {
            // "3.5%" becomes 3.5, then 0.035. Text without the symbol is still divided, so "20"
            // gives 0.2.
            return GetNum(value, symbol) / 100;
        }

        public static bool IsPortOpen(string host, int port, TimeSpan timeout)
        {
            try
            {
                using var client = new TcpClient();
                // Wait returns false when the timeout passes first. A refused or failed connect
                // throws inside Wait and lands in the catch, so every failure reads as false.
                return client.ConnectAsync(host, port).Wait(timeout) && client.Connected;
            }
            catch
            {
                return false;
            }
        }
    }
}
