// Stand-in for the Salaros.ConfigParser package (namespace Salaros.Configuration), which the
// registries reached here do not serve: a small INI reader with only the members the importer calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Salaros.Configuration
{
    public enum MultiLineValues
    {
        QuoteDelimitedValues
    }

    public class ConfigParserSettings
    {
        public MultiLineValues MultiLineValues { get; set; }

        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
    }

    public class ConfigKeyValue
    {
        public string Name { get; set; }

        public object ValueRaw { get; set; }
    }

    public class ConfigSection
    {
        public string SectionName { get; set; }

        public ConfigSection Section => this;

        public List<ConfigKeyValue> Keys { get; } = new List<ConfigKeyValue>();
    }

    public class ConfigParser
    {
        private readonly List<ConfigSection> sections = new List<ConfigSection>();
        private readonly ConfigParserSettings settings;

        public ConfigParser(ConfigParserSettings settings)
        {
            this.settings = settings ?? new ConfigParserSettings();
        }

        public ConfigParser(string path, ConfigParserSettings settings) : this(settings)
        {
            ConfigSection section = null;
            ConfigKeyValue open = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (open != null)
                {
                    var end = line.EndsWith("\"", StringComparison.Ordinal);
                    open.ValueRaw = open.ValueRaw + "\n" + (end ? line.Substring(0, line.Length - 1) : line);
                    open = end ? null : open;
                }
                else if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal) || line.StartsWith("#", StringComparison.Ordinal))
                {
                }
                else if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    section = new ConfigSection { SectionName = line.Substring(1, line.Length - 2).Trim() };
                    sections.Add(section);
                }
                else if (section != null && line.Contains("="))
                {
                    var at = line.IndexOf('=');
                    var key = new ConfigKeyValue { Name = line.Substring(0, at).Trim(), ValueRaw = line.Substring(at + 1).Trim() };
                    var value = (string)key.ValueRaw;
                    if (value.StartsWith("\"", StringComparison.Ordinal))
                    {
                        var closed = value.Length > 1 && value.EndsWith("\"", StringComparison.Ordinal);
                        key.ValueRaw = value.Substring(1, value.Length - (closed ? 2 : 1));
                        open = closed ? null : key;
                    }
                    section.Keys.Add(key);
                }
            }
        }

        public IEnumerable<ConfigSection> Sections => sections;

        public ConfigSection this[string name] =>
            sections.FirstOrDefault(s => string.Equals(s.SectionName, name, StringComparison.OrdinalIgnoreCase));

        public string GetValue(string section, string key, string defaultValue)
        {
            var found = this[section]?.Keys.LastOrDefault(k => string.Equals(k.Name, key, StringComparison.OrdinalIgnoreCase));
            return found == null ? defaultValue : found.ValueRaw.ToString();
        }

        public bool GetValue(string section, string key, bool defaultValue)
        {
            return bool.TryParse(GetValue(section, key, null), out var value) ? value : defaultValue;
        }

        public int GetValue(string section, string key, int defaultValue, NumberStyles numberStyles)
        {
            return int.TryParse(GetValue(section, key, null), numberStyles, settings.Culture, out var value) ? value : defaultValue;
        }

        public string[] GetArrayValue(string section, string key, string[] defaultValue = null)
        {
            var value = GetValue(section, key, null);
            return value == null ? defaultValue : value.Split('\n').Select(v => v.Trim()).Where(v => v.Length != 0).ToArray();
        }
    }
}
