// Stand-in for BepInEx: plugin base class and attributes, config files/entries/keyboard shortcuts, and log sources printing to the event log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>
        /// Config files go to a per-process folder under the system temp directory here, not to the
        /// game's BepInEx config folder, so settings do not carry over between runs.
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(Path.GetTempPath(), "standin-bepinex-" + System.Diagnostics.Process.GetCurrentProcess().Id, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private PluginInfo info;
        private ConfigFile config;
        private ManualLogSource logger;
        /// <summary>
        /// Here a plugin class without BepInPlugin gets its name and GUID from its type. Real
        /// BepInEx refuses to create such a plugin.
        /// </summary>
        private BepInPlugin Meta => (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin)) ?? new BepInPlugin(GetType().FullName, GetType().Name, "0.0.0");
        public PluginInfo Info => info ??= new PluginInfo { Location = GetType().Assembly.Location };
        public ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Meta.GUID + ".cfg"), true);
        protected ManualLogSource Logger => logger ??= new ManualLogSource(Meta.Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => StandIn.Events.Log("log", $"[Info:{SourceName}] {data}");
        public void LogWarning(object data) => StandIn.Events.Log("log", $"[Warning:{SourceName}] {data}");
        public void LogError(object data) => StandIn.Events.Log("log", $"[Error:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }
        public ConfigDescription(string description) { Description = description ?? ""; }
    }

    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; Modifiers = modifiers ?? Array.Empty<KeyCode>(); }
        private bool ModifiersHeld() => (Modifiers ?? Array.Empty<KeyCode>()).All(Input.GetKey);
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();
        public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers ?? Array.Empty<KeyCode>()));
        public static KeyboardShortcut Deserialize(string text)
        {
            try
            {
                var keys = text.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k)).ToArray();
                return keys.Length == 0 ? new KeyboardShortcut(KeyCode.None) : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
            }
            catch { return new KeyboardShortcut(KeyCode.None); }
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
        protected ConfigEntryBase(ConfigFile file, string section, string key, Type type, object defaultValue, ConfigDescription description)
        { ConfigFile = file; Section = section; Key = key; SettingType = type; Description = description ?? new ConfigDescription(""); }

        internal string Serialize()
        {
            var v = BoxedValue;
            return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v?.ToString() ?? "";
        }
        /// <summary>
        /// A value that fails to parse is dropped silently here and the previous value stays.
        /// BepInEx logs a warning in that case.
        /// </summary>
        internal void Deserialize(string text)
        {
            try
            {
                object v;
                if (SettingType == typeof(string)) v = text;
                else if (SettingType == typeof(KeyboardShortcut)) v = KeyboardShortcut.Deserialize(text);
                else if (SettingType.IsEnum) v = Enum.Parse(SettingType, text);
                else v = Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
                BoxedValue = v;
            }
            catch (Exception) { }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, typeof(T), defaultValue, description) { value = defaultValue; }
        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                ConfigFile.OnSettingChanged();
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            Reload();
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// This stub does not check whether the value type can be written to a config file. BepInEx
        /// throws an ArgumentException for unsupported types.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue((section, key), out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            entries[(section, key)] = entry;
            if (orphans.TryGetValue((section, key), out var text)) { orphans.Remove((section, key)); bool s = SaveOnConfigSet; SaveOnConfigSet = false; entry.Deserialize(text); SaveOnConfigSet = s; }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnSettingChanged() { if (SaveOnConfigSet) Save(); }

        public void Reload()
        {
            orphans.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim(), val = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue((section, key), out var e)) { bool s = SaveOnConfigSet; SaveOnConfigSet = false; e.Deserialize(val); SaveOnConfigSet = s; }
                else orphans[(section, key)] = val;
            }
        }

        public void Save()
        {
            var dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var lines = new List<string>();
            foreach (var group in entries.Values.GroupBy(e => e.Section).OrderBy(g => g.Key))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group)
                {
                    // Only the description is written above each key here. BepInEx also writes the
                    // setting type and the default value as comment lines.
                    if (e.Description.Description.Length > 0) lines.Add("## " + e.Description.Description.Replace("\n", "\n## "));
                    lines.Add(e.Key + " = " + e.Serialize());
                }
                lines.Add("");
            }
            foreach (var o in orphans) { lines.Add("[" + o.Key.Item1 + "]"); lines.Add(o.Key.Item2 + " = " + o.Value); }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
