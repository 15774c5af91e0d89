// A small working replacement for the BepInEx loader's config file, written from the plug-in's
// callers (SkyfallArtillerySettings binds and sets float entries); it is not the real loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    // One setting of the file, bound or only read from it, with its value as text.
    internal class ConfigLine
    {
        public string Section, Key, Description, Text;
        public object Entry;
    }

    public class ConfigFile
    {
        readonly List<ConfigLine> lines = new List<ConfigLine>();
        readonly string path;

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "", description = null;
            foreach (string raw in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("#"))
                {
                    description = line.TrimStart('#').Trim();
                }
                else if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0)
                {
                    string key = line.Substring(0, equals).Trim();
                    lines.RemoveAll(l => l.Section == section && l.Key == key);
                    lines.Add(new ConfigLine { Section = section, Key = key, Description = description, Text = line.Substring(equals + 1).Trim() });
                    description = null;
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigLine line = lines.Find(l => l.Section == section && l.Key == key);
            if (line?.Entry is ConfigEntry<T> bound)
            {
                return bound;
            }
            if (line == null)
            {
                line = new ConfigLine { Section = section, Key = key };
                lines.Add(line);
            }
            // A value typed into the file is used as it is; a missing or unparsable one gives the default.
            T value = line.Text != null && TryParse(line.Text, out T read) ? read : defaultValue;
            line.Description = description;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, line);
            line.Entry = entry;
            entry.Value = value;
            return entry;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (string section in lines.Select(l => l.Section).Distinct())
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigLine line in lines.Where(l => l.Section == section))
                {
                    if (line.Description != null)
                    {
                        text.Append("# ").Append(line.Description.Replace('\n', ' ')).Append('\n');
                    }
                    text.Append(line.Key).Append(" = ").Append(line.Text).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }

        // Numbers in the invariant culture.
        static bool TryParse<T>(string text, out T value)
        {
            try
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }
    }

    public sealed class ConfigEntry<T>
    {
        readonly ConfigFile file;
        readonly ConfigLine line;
        T value;

        internal ConfigEntry(ConfigFile file, ConfigLine line)
        {
            this.file = file;
            this.line = line;
        }

        // Setting stores the value and saves the file at once.
        public T Value
        {
            get { return value; }
            // Unlike BepInEx, which returns without saving or raising a change when the new value
            // equals the old one, this stub rewrites the whole file on every set, even when the
            // value is unchanged.
            set
            {
                this.value = value;
                line.Text = Convert.ToString(value, CultureInfo.InvariantCulture);
                file.Save();
            }
        }
    }
}
