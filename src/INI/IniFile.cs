using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Privifen.V7000.INI
{
    /// <summary>
    /// Reads and writes an INI file of [Section] and Key=Value lines in Encoding.Default, in the
    /// manner of the Windows profile functions: sections and keys match in any case, blank lines and
    /// lines starting with ';' are skipped, and spaces and tabs around keys and values are dropped.
    /// Every read reads the file from disk and every write updates it at once.
    /// </summary>
    public class IniFile : IIniFile
    {
        private static readonly char[] blanks = new char[] { ' ', '\t' };

        public string Filename { get; set; }

        public IniFile()
            : this(String.Empty)
        {
        }

        public IniFile(string filename)
        {
            Filename = filename;
        }

        public string ReadString(string section, string key)
        {
            return ReadString(section, key, String.Empty);
        }

        /// <summary>
        /// Returns defaultValue when the file, the section or the key is missing.
        /// </summary>
        public string ReadString(string section, string key, string defaultValue)
        {
            List<string> lines = ReadLines();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            if (index < 0)
            {
                return defaultValue;
            }
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim(blanks);
        }

        public int ReadInteger(string section, string key)
        {
            return ReadInteger(section, key, 0);
        }

        public int ReadInteger(string section, string key, int defaultValue)
        {
            int value;
            if (Int32.TryParse(ReadString(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Replaces the key's line, or adds it at the end of its section, or adds the section at the
        /// end of the file, creating the file if needed; a null value removes the key.
        /// </summary>
        public void Write(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            string line = key + "=" + value;
            if (value == null)
            {
                if (index < 0)
                {
                    return;
                }
                lines.RemoveAt(index);
            }
            else if (index >= 0)
            {
                lines[index] = line;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, line);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(Filename, lines, Encoding.Default);
        }

        public void Write(string section, string key, int value)
        {
            Write(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The file's lines, or none when it does not exist.
        /// </summary>
        private List<string> ReadLines()
        {
            if (String.IsNullOrEmpty(Filename) || !File.Exists(Filename))
            {
                return new List<string>();
            }
            return new List<string>(File.ReadAllLines(Filename, Encoding.Default));
        }

        /// <summary>
        /// Returns the index of the key's line in the first section of that name, or -1; sectionEnd
        /// is the index just after the section's last non-blank line, or -1 when the section is
        /// missing.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; ++i)
            {
                string line = lines[i].Trim(blanks);
                if (line.Length == 0 || line[0] == ';')
                {
                    continue;
                }
                if (line[0] == '[')
                {
                    if (inSection)
                    {
                        break;
                    }
                    int close = line.IndexOf(']');
                    string name = (close < 0 ? line.Substring(1) : line.Substring(1, close - 1)).Trim(blanks);
                    inSection = String.Equals(name, section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (inSection)
                {
                    sectionEnd = i + 1;
                    int equals = line.IndexOf('=');
                    if (equals >= 0 && String.Equals(line.Substring(0, equals).Trim(blanks), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
