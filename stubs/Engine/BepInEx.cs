// Stand-in for the BepInEx mod loader's plug-in API: BaseUnityPlugin with its settings file
// (BepInEx/config/<GUID>.cfg under the working folder) and its log source, which writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string sourceName) => _name = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogDebug(object data) => Write("Debug", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string Describe();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        internal override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        internal override string Describe() => $"From {ConfigFile.Format(MinValue)} to {ConfigFile.Format(MaxValue)}";
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigDescription _description;
        private T _value;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            _description = description;
            _value = defaultValue;
        }

        /// <summary>Kept within the entry's acceptable values.</summary>
        public T Value
        {
            get => _value;
            set => _value = _description.AcceptableValues == null ? value : (T)_description.AcceptableValues.Clamp(value!);
        }
    }

    /// <summary>
    /// Reads `[Section]` headers and `Key = value` lines (`#` starts a comment); each bound entry takes the
    /// file's value, and an entry the file lacks keeps its default, which is added to the file with its
    /// description.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _read = new();
        private string _lastSection = "";

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    _lastSection = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _read[(_lastSection, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(defaultValue, configDescription);
            if (!_read.TryGetValue((section, key), out var text))
            {
                Append(section, key, defaultValue!, configDescription);
                return entry;
            }
            try
            {
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // An unreadable value leaves the default in place.
            }
            return entry;
        }

        internal static string Format(object value) => value is bool flag
            ? (flag ? "true" : "false")
            : Convert.ToString(value, CultureInfo.InvariantCulture)!;

        private void Append(string section, string key, object defaultValue, ConfigDescription description)
        {
            var lines = new List<string>();
            if (section != _lastSection)
            {
                lines.Add($"[{section}]");
                lines.Add("");
                _lastSection = section;
            }
            lines.Add($"## {description.Description}");
            lines.Add($"# Setting type: {defaultValue.GetType().Name}");
            lines.Add($"# Default value: {Format(defaultValue)}");
            if (description.AcceptableValues != null)
            {
                lines.Add($"# Acceptable value range: {description.AcceptableValues.Describe()}");
            }
            lines.Add($"{key} = {Format(defaultValue)}");
            lines.Add("");
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.AppendAllLines(_path, lines);
        }
    }
}
