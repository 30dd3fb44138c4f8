// Stand-in for BepInEx, the plug-in loader: plug-in attributes, the base plug-in with its config
// file and logger, config entries that really bind, clamp, save and reload, keyboard shortcuts,
// and UnityInput, whose held and pressed keys the host sets each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string guid) { DependencyGUID = guid; }
        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The folder the loader keeps config files in; the host sets it before loading.</summary>
        public static string ConfigFolder { get; set; } = Path.GetTempPath();

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            // Creates GUID.cfg in ConfigFolder, which is the system temp folder unless the host
            // sets another, where BepInEx keeps the file in its own config folder.
            Config = new Configuration.ConfigFile(Path.Combine(ConfigFolder, info.GUID + ".cfg"));
            Logger = new Logging.ManualLogSource(info.Name);
        }

        public Configuration.ConfigFile Config { get; }
        protected Logging.ManualLogSource Logger { get; }
    }

    /// <summary>Keyboard state of this frame, set by the host.</summary>
    public class UnityInput
    {
        public static UnityInput Current { get; } = new UnityInput();
        public readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        public bool GetKey(KeyCode key) => Held.Contains(key) || Pressed.Contains(key);
        public bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Offers only info and warning and passes each line to the static Written event, where BepInEx
    /// also has debug, message, error and fatal levels and sends lines to its log listeners.
    /// </summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public static event Action<string> Written;
        private void Write(string level, object data) => Written?.Invoke($"[{level,-7}:{SourceName}] {data}");
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Accepts any pair of bounds, where BepInEx throws when the minimum is not below the
        /// maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Definition = new ConfigDefinition(section, key);
            Description = description;
        }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        private readonly ConfigFile _file;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            Value = defaultValue;
            _file = file;
        }

        /// <summary>Setting a new value saves the file, as the loader does.</summary>
        public T Value
        {
            get => _value;
            // Raises no SettingChanged event, unlike BepInEx, which raises one on each change.
            set
            {
                T clamped = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                if (EqualityComparer<T>.Default.Equals(clamped, _value)) return;
                _value = clamped;
                _file?.Changed();
            }
        }

        internal override string Text
        {
            get => Convert.ToString(_value, CultureInfo.InvariantCulture);
            set
            {
                if (typeof(T).IsEnum) Value = (T)Enum.Parse(typeof(T), value.Trim(), true);
                else Value = (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>A config file of "[Section]" headers and "Key = Value" lines.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        /// <summary>Values in the file that no entry is bound to yet; saving keeps them.</summary>
        private readonly Dictionary<(string, string), string> _orphans;

        /// <summary>Values read from the file are being set; they need no save.</summary>
        private bool _reading;

        public ConfigFile(string path) { ConfigFilePath = path; _orphans = Read(); }
        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            // A key that was bound before with another type gets a second entry here, where
            // BepInEx throws instead.
            if (Find(section, key) is ConfigEntry<T> existing)
                return existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            _entries.Add(entry);
            if (_orphans.Remove((section, key), out string text)) TrySet(entry, text);
            Save();
            return entry;
        }

        public void Reload()
        {
            foreach (var pair in Read())
            {
                var entry = Find(pair.Key.Item1, pair.Key.Item2);
                if (entry != null) TrySet(entry, pair.Value);
            }
        }

        /// <summary>
        /// Writes only section headers, keys and values, without the description, type and default
        /// comments that BepInEx writes above each setting.
        /// </summary>
        public void Save()
        {
            var lines = new List<string>();
            var all = _entries.Select(e => (e.Definition.Section, e.Definition.Key, e.Text))
                .Concat(_orphans.Select(o => (o.Key.Item1, o.Key.Item2, o.Value)));
            foreach (var group in all.GroupBy(e => e.Item1))
            {
                lines.Add($"[{group.Key}]");
                foreach (var entry in group) lines.Add($"{entry.Item2} = {entry.Item3}");
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private ConfigEntryBase Find(string section, string key) =>
            _entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);

        internal void Changed()
        {
            if (!_reading) Save();
        }

        private void TrySet(ConfigEntryBase entry, string text)
        {
            _reading = true;
            try { entry.Text = text; }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException) { }
            finally { _reading = false; }
        }

        private Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            if (!File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.IndexOf('=') is int eq && eq > 0 && !line.StartsWith("#"))
                    values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return values;
        }
    }

    public struct KeyboardShortcut
    {
        /// <summary>
        /// Keeps the modifiers as given and offers no IsDown, IsPressed or IsUp, where BepInEx
        /// drops duplicate modifiers and checks the keys through those methods.
        /// </summary>
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers ?? new KeyCode[0];
        }
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
    }
}

namespace HarmonyLib
{
    /// <summary>
    /// The Harmony that BepInEx bundles can remove its own patches in one call; the served
    /// Lib.Harmony does the same work through UnpatchAll with its id.
    /// </summary>
    public static class HarmonySelfExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
