/*
 * Reads and writes the tool's INI settings file as named sections of key=value lines. Section
 * names and keys match without regard to case, and both keep the order they were first seen or
 * added in, so a load followed by a save keeps their order; comments and blank lines are not kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ScreenGenieConfigEditor.Models
{
    public sealed class IniFile
    {
        private readonly List<IniSection> sections = [];

        /// <summary>
        /// The sections in file order, or in the order GetOrAddSection added them.
        /// </summary>
        public IEnumerable<IniSection> Sections => sections;

        /// <summary>
        /// A "[Name]" line opens a section, and a name seen again continues it; a "key=value" line
        /// splits at the first '=' with both sides trimmed. Blank lines, ';' and '#' comments, lines
        /// with no '=' and lines before the first section are skipped.
        /// </summary>
        public static IniFile Load(string path)
        {
            var ini = new IniFile();
            IniSection? current = null;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(';') || line.StartsWith('#'))
                {
                    continue;
                }

                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    current = ini.GetOrAddSection(line[1..^1].Trim());
                    continue;
                }

                var equals = line.IndexOf('=');
                if (current == null || equals < 0)
                {
                    continue;
                }

                current.Set(line[..equals].Trim(), line[(equals + 1)..].Trim());
            }

            return ini;
        }

        /// <summary>
        /// Writes each section as its "[Name]" line and its "key=value" lines, with a blank line
        /// between sections.
        /// </summary>
        public void Save(string path)
        {
            var blocks = sections.Select(section =>
                string.Join(Environment.NewLine, [$"[{section.Name}]", .. section.Lines()]));
            File.WriteAllText(path, string.Join(Environment.NewLine + Environment.NewLine, blocks) + Environment.NewLine);
        }

        /// <summary>
        /// Returns null when no section has that name.
        /// </summary>
        public IniSection? GetSection(string name)
        {
            return sections.FirstOrDefault(section => section.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the section of that name, appending a new empty one when there is none.
        /// </summary>
        public IniSection GetOrAddSection(string name)
        {
            var section = GetSection(name);
            if (section == null)
            {
                section = new IniSection(name);
                sections.Add(section);
            }

            return section;
        }
    }

    public sealed class IniSection
    {
        private readonly OrderedDictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);

        internal IniSection(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returns null when the key is absent.
        /// </summary>
        public string? Get(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// A missing key gives defaultValue; Yes, True, On or 1, in any case, give true, and any
        /// other value gives false.
        /// </summary>
        public bool GetBool(string key, bool defaultValue)
        {
            var value = Get(key);
            if (value == null)
            {
                return defaultValue;
            }

            return value.ToUpperInvariant() is "YES" or "TRUE" or "ON" or "1";
        }

        /// <summary>
        /// A missing key, or a value that is not a whole number in invariant culture, gives null.
        /// </summary>
        public int? GetInt(string key)
        {
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                ? number
                : null;
        }

        /// <summary>
        /// Replaces the value of a key that is there, keeping its place; a new key goes last.
        /// </summary>
        public void Set(string key, string value)
        {
            values[key] = value;
        }

        public void SetBool(string key, bool value, string trueWord, string falseWord)
        {
            Set(key, value ? trueWord : falseWord);
        }

        /// <summary>
        /// Null writes no key, so a value that was missing stays missing after a save.
        /// </summary>
        public void SetInt(string key, int? value)
        {
            SetString(key, value?.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Null writes no key, so a value that was missing stays missing after a save.
        /// </summary>
        public void SetString(string key, string? value)
        {
            if (value != null)
            {
                Set(key, value);
            }
        }

        internal IEnumerable<string> Lines()
        {
            return values.Select(pair => $"{pair.Key}={pair.Value}");
        }
    }
}
