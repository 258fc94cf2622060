// Stand-in for Nini (not served by NuGet): a small INI reader and writer with only the members
// that EvteBex calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nini.Ini;

namespace Nini.Ini
{
    /// <summary>Sections of key=value lines, in file order; ';' and '#' start comments.</summary>
    public class IniDocument
    {
        public readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> Sections =
            new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        public IniDocument(string path)
        {
            List<KeyValuePair<string, string>> current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    current = new List<KeyValuePair<string, string>>();
                    Sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(line.Substring(1, line.Length - 2).Trim(), current));
                }
                else if (current != null && line.Contains("="))
                {
                    var at = line.IndexOf('=');
                    current.Add(new KeyValuePair<string, string>(line.Substring(0, at).Trim(), line.Substring(at + 1).Trim()));
                }
            }
        }
    }
}

namespace Nini.Config
{
    public interface IConfig
    {
        string Name { get; }
        string Get(string key);
        string Get(string key, string defaultValue);
        int GetInt(string key, int defaultValue);
        bool GetBoolean(string key);
        void Set(string key, object value);
    }

    public interface IConfigSource
    {
        ConfigCollection Configs { get; }
        IConfig AddConfig(string name);
        void Save();
    }

    public class ConfigCollection : List<IConfig>
    {
        /// <summary>The section of that name, or null when the file has none.</summary>
        public IConfig this[string name] => this.FirstOrDefault(c => c.Name == name);
    }

    public class IniConfig : IConfig
    {
        internal readonly List<KeyValuePair<string, string>> Keys;

        public IniConfig(string name, List<KeyValuePair<string, string>> keys)
        {
            Name = name;
            Keys = keys;
        }

        public string Name { get; }

        public string Get(string key) => Get(key, null);

        public string Get(string key, string defaultValue)
        {
            var found = Keys.FindIndex(k => k.Key == key);
            return found < 0 ? defaultValue : Keys[found].Value;
        }

        public int GetInt(string key, int defaultValue)
        {
            var value = Get(key);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(string key)
        {
            var value = Get(key) ?? throw new ArgumentException($"Value not found: {key}");
            switch (value.ToLowerInvariant())
            {
                case "true": case "1": case "yes": case "on": return true;
                case "false": case "0": case "no": case "off": return false;
                default: throw new ArgumentException($"Value is not a boolean: {key}={value}");
            }
        }

        public void Set(string key, object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            var found = Keys.FindIndex(k => k.Key == key);
            if (found < 0) Keys.Add(new KeyValuePair<string, string>(key, text));
            else Keys[found] = new KeyValuePair<string, string>(key, text);
        }
    }

    public class IniConfigSource : IConfigSource
    {
        private readonly string path;

        public IniConfigSource(string filePath)
        {
            path = filePath;
            foreach (var section in new IniDocument(filePath).Sections)
            {
                Configs.Add(new IniConfig(section.Key, section.Value));
            }
        }

        public ConfigCollection Configs { get; } = new ConfigCollection();

        public IConfig AddConfig(string name)
        {
            var config = new IniConfig(name, new List<KeyValuePair<string, string>>());
            Configs.Add(config);
            return config;
        }

        public void Save()
        {
            // Comments and blank lines of the file are lost on saving, since IniDocument keeps
            // only sections and keys, while Nini writes a saved file back with its comments.
            using (var writer = new StreamWriter(path))
            {
                foreach (IniConfig config in Configs)
                {
                    writer.WriteLine($"[{config.Name}]");
                    foreach (var key in config.Keys) writer.WriteLine($"{key.Key} = {key.Value}");
                    writer.WriteLine();
                }
            }
        }
    }
}
