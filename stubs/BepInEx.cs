/*
 * Stand-in for the BepInEx mod loader's API that the plug-in uses: the [BepInPlugin] attribute,
 * BaseUnityPlugin with its Logger and Config, a console log source, and a working configuration
 * file (read at start, every bound entry written back with its description and held to its
 * range). Not BepInEx itself; the start in example/ does the loader's part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    /// <summary>Where the loader keeps its files; the start sets the config folder.</summary>
    public static class Paths
    {
        public static string ConfigPath = "config";
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Named after the plug-in, as the loader names each plug-in's log source.</summary>
        protected ManualLogSource Logger { get; }

        /// <summary>The plug-in's own file, &lt;config folder&gt;/&lt;GUID&gt;.cfg.</summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        /// <summary>Writes the line to the console, as the loader's console log shows it.</summary>
        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info   :{SourceName}] {data}");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest value this accepts.</summary>
        public abstract object Clamp(object value);

        /// <summary>The line written under the description in the file.</summary>
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue);
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        internal abstract string DefaultText { get; }
        internal abstract string ValueText { get; }

        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _default;
        private T _value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            _default = defaultValue;
            Value = defaultValue;
        }

        /// <summary>Held to the entry's acceptable values on every set.</summary>
        public T Value
        {
            get => _value;
            set => _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        internal override string DefaultText => ConfigFile.Write(_default);
        internal override string ValueText => ConfigFile.Write(_value);
    }

    /// <summary>One .cfg file: "[Section]" headers, "Key = Value" lines, "#" comments.</summary>
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> _onFile = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    _onFile[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The file's value where it has one that reads as T, else the default; the file is then written anew.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (_onFile.TryGetValue((section, key), out string text))
            {
                try
                {
                    entry.Value = (T)Read(text, typeof(T));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is NotSupportedException)
                {
                    // A value that does not read as T keeps the default, as the file is rewritten.
                }
            }
            _entries.RemoveAll(e => e.Section == section && e.Key == key);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Writes every bound entry, grouped by section, each under its description.</summary>
        public void Save()
        {
            var s = new StringBuilder();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                s.Append('[').Append(group.Key).Append("]\n\n");
                foreach (ConfigEntryBase entry in group)
                {
                    s.Append("## ").Append(entry.Description.Description).Append('\n');
                    s.Append("# Default value: ").Append(entry.DefaultText).Append('\n');
                    if (entry.Description.AcceptableValues != null)
                        s.Append(entry.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    s.Append(entry.Key).Append(" = ").Append(entry.ValueText).Append("\n\n");
                }
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, s.ToString());
        }

        internal static object Read(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true) : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);

        internal static string Write(object value) =>
            value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
    }
}
