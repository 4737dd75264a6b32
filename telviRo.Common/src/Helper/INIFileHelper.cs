/*
 * Reads and writes key=value pairs in an INI-style text file, by default config.ini beside the
 * program. Both methods re-read the whole file under one lock, so their reads and writes within
 * this process do not interleave. Section and key names match ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace telviRo.Common.Helper
{
    /// <summary>
    /// config.ini in the program's base folder
    /// </summary>
    public static class INIFileHelper
    {
        private static readonly object locker = new object();

        /// <summary>
        /// Settable so another file can be used; change it before the first read or write.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");

        public static string IniReadValue(string section, string key)
        {
            lock (locker)
            {
                // A missing file and a missing key both give "", so callers cannot tell them
                // apart.
                if (!File.Exists(FilePath)) return "";
                string current = null;
                foreach (string raw in File.ReadAllLines(FilePath))
                {
                    string line = raw.Trim();
                    // Header text is trimmed, so "[ SYSTEM ]" names the section SYSTEM.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int index = line.IndexOf('=');
                    // Lines before the first header belong to no section and are skipped. index >
                    // 0 skips lines with no '=' or starting with it. The first match wins and the
                    // value is trimmed, so "Port = 80 " gives "80".
                    if (index > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(index + 1).Trim();
                    }
                }
                return "";
            }
        }

        public static void IniWriteValue(string section, string key, string value)
        {
            lock (locker)
            {
                var lines = File.Exists(FilePath) ? new List<string>(File.ReadAllLines(FilePath)) : new List<string>();
                string current = null;
                int sectionEnd = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) continue;
                    // Remembers the last non-blank line of the section. A new key then goes after
                    // the existing ones, and blank lines after them stay below.
                    if (line.Length > 0) sectionEnd = i;
                    int index = line.IndexOf('=');
                    if (index > 0 && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The whole line is rewritten with the caller's key spelling and no spaces
                        // around '='.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(FilePath, lines);
                        return;
                    }
                }
                // Reached only when the key was not found. sectionEnd is still -1 when the section
                // is missing or has no non-blank lines.
                if (sectionEnd < 0)
                {
                    int header = lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
                    if (header < 0)
                    {
                        // A missing section gets a new header appended at the end of the file.
                        lines.Add("[" + section + "]");
                        header = lines.Count - 1;
                    }
                    sectionEnd = header;
                }
                // Example: lines "[SYSTEM]", "MachineId=1", "" with a new key Url put "Url=..." at
                // index 2, before the blank line.
                lines.Insert(sectionEnd + 1, key + "=" + value);
                File.WriteAllLines(FilePath, lines);
            }
        }
    }
}
