/*
 * Reads one value from an INI-style text file, reading and scanning the whole file on every call.
 * Section and key names match without regard to case, and whitespace around names and values is
 * trimmed.
 */
using System;
using System.IO;

namespace ELRETRA.Software.Common.Tool
{
    /// <summary>
    /// INI文件读取, in managed code
    /// </summary>
    public class IniFile
    {
        private string m_Path;

        public IniFile(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// 读取字符串, the default when the file, the section or the key is missing
        /// </summary>
        public string ReadString(string section, string key, string defaultValue)
        {
            if (!File.Exists(m_Path))
            {
                return defaultValue;
            }

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(m_Path))
            {
                string line = rawLine.Trim();
                // A header switches matching on or off, so keys under a later header of another
                // section no longer match, and a repeated section header turns matching back on.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("="))
                {
                    // The split is at the first '=', so a value may itself contain '=': "conn =
                    // a=b" gives key "conn" and value "a=b".
                    int index = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The first matching line wins, even if the key appears again further
                        // down.
                        return line.Substring(index + 1).Trim();
                    }
                }
            }

            return defaultValue;
        }
    }
}
