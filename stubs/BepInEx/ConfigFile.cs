// Stands in for BepInEx: a plugin's config file, "[Section]" headers over "Key = value" lines.
namespace BepInEx.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Unlike BepInEx, which loads the file once and keeps entries in memory, Bind here rereads the
    /// file on each call and writes only "##" description lines, with no type or default-value
    /// lines.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Reads the key from the file; when the file does not hold it, writes the default there
        /// under its section, with the description as "##" comment lines, and returns it.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            bool inSection = false;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    inSection = line.Substring(1, line.Length - 2).Trim() == section;
                else if (inSection && !line.StartsWith("#") && eq > 0 && line.Substring(0, eq).Trim() == key)
                    return new ConfigEntry<T>(Parse<T>(line.Substring(eq + 1).Trim()));
                if (inSection && line.Length > 0)
                    insertAt = i + 1;
            }

            var entry = new List<string>();
            if (insertAt < 0)
            {
                if (lines.Count > 0)
                    entry.Add("");
                entry.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            entry.Add("");
            entry.AddRange(description.Split('\n').Select(l => "## " + l));
            entry.Add(key + " = " + defaultValue);
            lines.InsertRange(insertAt, entry);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<T>(defaultValue);
        }

        private static T Parse<T>(string text)
        {
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), text, true);
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigEntry<T>
    {
        public ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only here, whereas BepInEx's ConfigEntry also lets Value be set.
        /// </summary>
        public T Value { get; }
    }
}
