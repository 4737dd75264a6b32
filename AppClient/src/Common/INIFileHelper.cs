/*
 * Reads one value from an INI-style text file and rescans the whole file on every call. Section
 * and key match case-insensitively, and a missing file or a missing entry gives an empty string.
 */
using System;
using System.IO;

namespace AppClientWinform.Common
{
    public class INIFileHelper
    {
        public string Path { get; }

        public INIFileHelper(string path)
        {
            Path = path;
        }

        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(Path)) return "";

            string current = null;
            foreach (string raw in File.ReadAllLines(Path))
            {
                string line = raw.Trim();
                // A bracketed line changes the current section, so keys above the first header
                // belong to no section.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int index = line.IndexOf('=');
                // index > 0 skips lines with no '=' or an empty key. The first match wins, and the
                // value keeps everything after the first '=', so "URL=a=b" gives "a=b".
                if (index > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(index + 1).Trim();
                }
            }
            return "";
        }
    }
}
