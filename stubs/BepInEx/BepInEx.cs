// Stand-in for BepInEx (plugin base, attributes, logging, config file). Not the real BepInEx: a small
// working replacement. The config file is really read at start and written when an entry is bound, in the
// same plain "section / ## description / key = value" text form.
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
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }

        /// <summary>
        /// The flags argument is dropped here, whereas BepInEx keeps it in the attribute's Flags
        /// property.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config; the host sets it under its working folder.</summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true, info);
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        /// <summary>Debug lines are not shown, as with BepInEx's default log levels.</summary>
        public void LogDebug(object data) { }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string Describe();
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

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string Describe() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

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

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public object DefaultValue { get; protected set; }
        public abstract object BoxedValue { get; set; }

        internal static string Format(object value) => value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            Definition = definition;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
            value = defaultValue;
        }

        /// <summary>Kept within the acceptable values, if there are any.</summary>
        public T Value
        {
            get => value;
            // Setting Value here only clamps and stores it. BepInEx also raises SettingChanged and
            // saves the file when SaveOnConfigSet is true.
            set => this.value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>
    /// A plugin's settings file. Values read from the file at start are kept as text until an entry is
    /// bound; binding an entry takes the file's value (or the default) and writes the file.
    /// </summary>
    public class ConfigFile
    {
        private readonly BepInPlugin owner;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            Reload();
            if (saveOnInit) Save();
        }

        public void Reload()
        {
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Contains("="))
                {
                    string[] pair = line.Split(new[] { '=' }, 2);
                    string key = pair[0].Trim(), text = pair[1].Trim();
                    ConfigEntryBase entry = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
                    if (entry != null) entry.BoxedValue = Parse(text, entry.DefaultValue.GetType(), entry.DefaultValue);
                    else orphans[(section, key)] = text;
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.FirstOrDefault(e => e.Definition.Section == configDefinition.Section && e.Definition.Key == configDefinition.Key) is ConfigEntry<T> existing)
                return existing;
            var entry = new ConfigEntry<T>(configDefinition, defaultValue, configDescription);
            if (orphans.TryGetValue((configDefinition.Section, configDefinition.Key), out string text))
            {
                entry.Value = (T)Parse(text, typeof(T), defaultValue);
                orphans.Remove((configDefinition.Section, configDefinition.Key));
            }
            entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        private static object Parse(string text, Type type, object fallback)
        {
            try { return Convert.ChangeType(text, type, CultureInfo.InvariantCulture); }
            catch (FormatException) { return fallback; }
        }

        public void Save()
        {
            var lines = new List<string>();
            if (owner != null) lines.Add($"## Settings file was created by plugin {owner.Name} v{owner.Version}\n## Plugin GUID: {owner.GUID}\n");
            foreach (var section in entries.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                lines.Add($"[{section.Key}]\n");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add($"## {entry.Description.Description}");
                    lines.Add($"# Setting type: {entry.DefaultValue.GetType().Name}");
                    lines.Add($"# Default value: {ConfigEntryBase.Format(entry.DefaultValue)}");
                    if (entry.Description.AcceptableValues != null) lines.Add(entry.Description.AcceptableValues.Describe());
                    lines.Add($"{entry.Definition.Key} = {ConfigEntryBase.Format(entry.BoxedValue)}\n");
                }
            }
            foreach (var orphan in orphans) lines.Add($"[{orphan.Key.Item1}]\n{orphan.Key.Item2} = {orphan.Value}\n");
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, string.Join("\n", lines));
        }
    }
}
