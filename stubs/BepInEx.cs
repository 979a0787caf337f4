// Stand-in for BepInEx (the plug-in loader): the plug-in attribute, its base class with a logger and
// a config file, and the config file itself. Only what the plug-in calls; not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;

        /// <summary>
        /// Version is ignored in this stub; the real attribute keeps it as a System.Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public static class Paths
    {
        // BepInEx/config under the game's folder, which is the working folder.
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string name;

        public ManualLogSource(string name) { this.name = name; }

        /// <summary>
        /// This stub writes straight to the console, while BepInEx's log source hands each message
        /// to its log listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine("[Info:" + name + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error:" + name + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        // Values read from the file, kept for entries that nothing has bound yet.
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        readonly Dictionary<(string, string), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        public bool SaveOnConfigSet = true;

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && eq > 0) read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out var bound)) return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(this, description, defaultValue);
            if (read.TryGetValue((section, key), out string text))
                try { entry.value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            entries[(section, key)] = entry;
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            string section = null;
            foreach (var key in read.Keys.Union(entries.Keys).OrderBy(k => k.Item1, StringComparer.Ordinal).ThenBy(k => k.Item2, StringComparer.Ordinal))
            {
                if (key.Item1 != section) text.Append(section == null ? "" : "\n").Append('[').Append(section = key.Item1).Append("]\n");
                if (entries.TryGetValue(key, out var entry))
                    text.Append("\n## ").Append(entry.Description).Append('\n').Append(key.Item2).Append(" = ")
                        .Append(Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)).Append('\n');
                else text.Append('\n').Append(key.Item2).Append(" = ").Append(read[key]).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Description { get; }
        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(string description) { Description = description; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        internal T value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, string description, T value) : base(description)
        {
            this.file = file;
            this.value = value;
        }

        public override object BoxedValue => value;

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (file.SaveOnConfigSet) file.Save();
            }
        }
    }
}
