// Stand-in for BepInEx, the mod loader: the plug-in base class with its config file and log source,
// config entries kept in <GUID>.cfg under Paths.ConfigPath, and a log written to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// BepInEx's LogLevel is a flags enum that also has None, Fatal and All; this stub has only
    /// these five plain values.
    /// </summary>
    public enum LogLevel { Error, Warning, Message, Info, Debug }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), string> stored = new Dictionary<(string, string), string>();
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (File.Exists(path)) Load();
            if (saveOnInit) Save();
        }

        /// <summary>The stored value wins over the default when the file already has the entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, defaultValue, description);
            if (stored.TryGetValue((section, key), out var text)) entry.SetSerializedValue(text);
            entries[(section, key)] = entry;
            Save();
            return entry;
        }

        /// <summary>The bound entry, as a config manager finds it to set it from text.</summary>
        public ConfigEntryBase this[string section, string key] => entries[(section, key)];

        private void Load()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int split = line.IndexOf('=');
                    stored[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                }
            }
        }

        /// <summary>Writes every entry, bound ones with their descriptions, unbound ones as they were read.</summary>
        public void Save()
        {
            foreach (var pair in entries) stored[pair.Key] = pair.Value.GetSerializedValue();
            var lines = new List<string>();
            foreach (var group in stored.GroupBy(p => p.Key.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var pair in group)
                {
                    lines.Add("");
                    if (entries.TryGetValue(pair.Key, out var entry)) lines.Add("## " + entry.Description.Replace("\n", "\n## "));
                    lines.Add(pair.Key.Key + " = " + pair.Value);
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Description { get; protected set; }
        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, T defaultValue, string description)
        {
            this.file = file;
            value = defaultValue;
            Description = description;
        }

        /// <summary>A changed value is saved to the file at once.</summary>
        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                // BepInEx also raises SettingChanged on the entry and its ConfigFile when a value
                // changes; this stub only saves, so nothing can react to a change.
                this.value = value;
                file.Save();
            }
        }

        public override string GetSerializedValue() => value switch
        {
            bool b => b ? "true" : "false",
            Vector2 v => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", v.x, v.y),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };

        /// <summary>A value that does not parse leaves the current one, as BepInEx does.</summary>
        public override void SetSerializedValue(string text)
        {
            try
            {
                object parsed;
                if (typeof(T).IsEnum) parsed = Enum.Parse(typeof(T), text, true);
                else if (typeof(T) == typeof(Vector2))
                {
                    var parts = text.Split(',');
                    parsed = new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
                }
                else parsed = Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                Value = (T)parsed;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.WriteLine($"[Warning:    Config] Value '{text}' could not be read; keeping {GetSerializedValue()}.");
            }
        }
    }
}
