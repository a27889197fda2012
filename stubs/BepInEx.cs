/*
 * Stand-in for the BepInEx mod loader's library, which cannot be had here: only what the mod calls.
 * BaseUnityPlugin takes its GUID and name from its class's BepInPlugin attribute, reads its
 * settings from BepInEx/config/<GUID>.cfg under the working directory and logs to the console.
 * The cfg file is plain text: [Section] lines, "Key = value" lines and # comment lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _fileValues = new Dictionary<string, string>();
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _fileValues[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// The value is the file's for this section and key, else the default. Binding the same
        /// setting again, as a settings screen does, returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "\n" + key;
            if (_entries.TryGetValue(id, out object bound))
                return (ConfigEntry<T>)bound;

            T value = _fileValues.TryGetValue(id, out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            var entry = new ConfigEntry<T>(value);
            _entries[id] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        private T _value;

        public ConfigEntry(T value)
        {
            _value = value;
        }

        /// <summary>
        /// Raised when Value is set to a different value while the game runs.
        /// </summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info: " + _sourceName + "] " + data);
        }
    }
}
