using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Beldator.Utilities
{
    /// <summary>
    /// A Windows-style .ini file: [section] lines and key=value lines. Names compare without case;
    /// a SetValue writes the file at once, keeping its other lines.
    /// </summary>
    public class IniFile
    {
        private readonly string fileName;

        public IniFile(string iniFileName)
        {
            fileName = iniFileName;
        }

        private List<string> ReadLines()
        {
            if (!File.Exists(fileName))
                return new List<string>();
            return new List<string>(File.ReadAllLines(fileName, Encoding.Default));
        }

        private static string SectionOf(string line)
        {
            string s = line.Trim();
            if (s.StartsWith("[") && s.EndsWith("]"))
                return s.Substring(1, s.Length - 2).Trim();
            return null;
        }

        private static bool IsKey(string line, string key, out string value)
        {
            value = null;
            int pos = line.IndexOf('=');
            if (pos < 0 || string.Compare(line.Substring(0, pos).Trim(), key, true) != 0)
                return false;
            value = line.Substring(pos + 1).Trim();
            return true;
        }

        /// <summary>
        /// The value of the key, or null when the section or key is missing.
        /// </summary>
        public string GetValueS(string section, string key)
        {
            string current = null;
            foreach (string line in ReadLines())
            {
                string name = SectionOf(line);
                if (name != null)
                {
                    current = name;
                    continue;
                }
                string value;
                if (current != null && string.Compare(current, section, true) == 0 && IsKey(line, key, out value))
                    return value;
            }
            return null;
        }

        /// <summary>
        /// The value of the key as a number, or defaultValue when it is missing or not a number.
        /// </summary>
        public int GetValue(string section, string key, int defaultValue)
        {
            int value;
            if (int.TryParse(GetValueS(section, key), out value))
                return value;
            return defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string name = SectionOf(lines[i]);
                if (name != null)
                {
                    current = name;
                    continue;
                }
                if (current == null || string.Compare(current, section, true) != 0)
                    continue;
                string old;
                if (IsKey(lines[i], key, out old))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(fileName, lines.ToArray(), Encoding.Default);
                    return;
                }
                if (lines[i].Trim().Length > 0)
                    sectionEnd = i + 1;
            }

            if (sectionEnd < 0)
            {
                // A new section goes at the end; an existing empty one takes the key below its head.
                int head = lines.FindIndex(l => SectionOf(l) != null && string.Compare(SectionOf(l), section, true) == 0);
                if (head < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionEnd = lines.Count;
                }
                else
                    sectionEnd = head + 1;
            }
            lines.Insert(sectionEnd, key + "=" + value);
            File.WriteAllLines(fileName, lines.ToArray(), Encoding.Default);
        }

        public void SetValue(string section, string key, int value)
        {
            SetValue(section, key, value.ToString());
        }
    }
}
