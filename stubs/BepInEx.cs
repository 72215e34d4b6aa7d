/*
 * Stand-in for BepInEx, the mod loader: the plug-in attribute, the plug-in base class with its
 * config file and logger, and the loader's root folder. Only what the plug-in and the example host
 * call.
 */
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
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    /// <summary>Gives each plug-in its own cfg file, named by GUID, and a logger named after it.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public static class Paths
    {
        /// <summary>The folder BepInEx under the current directory, unless set.</summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// Reads "Key = Value" lines, and appends each bound key that the file lacks with its default,
    /// so that after a first run the file lists every option. Numbers are in the invariant culture
    /// and colours are RRGGBBAA hex, e.g. FFD700FF for opaque gold.
    /// </summary>
    public class ConfigFile
    {
        readonly string _path;
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        readonly HashSet<string> _sections = new HashSet<string>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                    _sections.Add(line.Trim());
                else if (eq > 0 && !line.TrimStart().StartsWith("#"))
                    _values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (_values.TryGetValue(key, out var text))
                return new ConfigEntry<T> { Value = (T)Parse(text, typeof(T)) };

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // A section's header goes in before its first key, e.g. "[Timing]" once above ReactionMs.
            if (_sections.Add("[" + section + "]"))
                File.AppendAllText(_path, "[" + section + "]\n\n");
            File.AppendAllText(_path, string.Format("## {0}\n{1} = {2}\n\n", description, key, Format(defaultValue)));
            return new ConfigEntry<T> { Value = defaultValue };
        }

        static object Parse(string text, Type type)
        {
            if (type != typeof(Color))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            uint v = uint.Parse(text, NumberStyles.HexNumber);
            return new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
        }

        static string Format(object value)
        {
            if (!(value is Color c))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}",
                (int)Math.Round(c.r * 255), (int)Math.Round(c.g * 255), (int)Math.Round(c.b * 255), (int)Math.Round(c.a * 255));
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes to the console, as BepInEx's console does.</summary>
    public class ManualLogSource
    {
        readonly string _name;

        public ManualLogSource(string name)
        {
            _name = name;
        }

        public void LogWarning(object data) => Console.WriteLine("[Warning:{0}] {1}", _name, data);
    }
}
