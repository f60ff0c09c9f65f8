// Stand-in for BepInEx.Configuration: ConfigFile, ConfigEntry, ConfigDescription and AcceptableValueRange. The file is
// read when the ConfigFile is made (so a player's edit takes effect at the next load) and written after every Bind
// and every change: `[Section]` headers, then per entry its description as a `## ` comment and `Key = Value`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>
/// Mirrors BepInEx's ConfigFile in reading, binding, clamping and saving. Unlike BepInEx, it writes
/// no header, setting type, default value or range lines; it writes only the description. Binding a
/// key already bound with another type adds a second entry.
/// </summary>
public class ConfigFile
{
    private readonly Dictionary<(string Section, string Key), string> _read = new();
    private readonly List<IEntry> _entries = new();

    public string ConfigFilePath { get; }

    public ConfigFile(string configPath)
    {
        ConfigFilePath = configPath;
        if (!File.Exists(configPath)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(configPath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
            int eq = line.IndexOf('=');
            if (eq > 0) _read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        => Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
        if (_entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound) return bound;
        T value = defaultValue;
        if (_read.TryGetValue((section, key), out var text))
        {
            try { value = Parse<T>(text); }
            catch (Exception e) when (e is FormatException or ArgumentException or OverflowException) { }
        }
        var entry = new ConfigEntry<T>(this, section, key, configDescription, value);
        _entries.Add(entry);
        Save();
        return entry;
    }

    private static T Parse<T>(string text)
    {
        if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text, true);
        return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    internal void Save()
    {
        var sb = new StringBuilder();
        foreach (var section in _entries.Select(e => e.Section).Distinct())
        {
            sb.Append('[').Append(section).Append("]\n\n");
            foreach (var e in _entries.Where(e => e.Section == section))
            {
                var about = e.Description?.Description;
                if (!string.IsNullOrEmpty(about)) sb.Append("## ").Append(about.Replace("\n", "\n## ")).Append('\n');
                sb.Append(e.Key).Append(" = ").Append(e.Text).Append("\n\n");
            }
        }
        var dir = Path.GetDirectoryName(ConfigFilePath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllText(ConfigFilePath, sb.ToString());
    }

    internal interface IEntry
    {
        string Section { get; }
        string Key { get; }
        ConfigDescription Description { get; }
        string Text { get; }
    }
}

public class ConfigEntry<T> : ConfigFile.IEntry
{
    private readonly ConfigFile _file;
    private T _value;

    public string Section { get; }
    public string Key { get; }
    public ConfigDescription Description { get; }
    public event EventHandler SettingChanged;

    internal ConfigEntry(ConfigFile file, string section, string key, ConfigDescription description, T value)
    {
        _file = file;
        Section = section;
        Key = key;
        Description = description;
        _value = Clamp(value);
    }

    public T Value
    {
        get => _value;
        set
        {
            var v = Clamp(value);
            if (EqualityComparer<T>.Default.Equals(v, _value)) return;
            _value = v;
            _file.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private T Clamp(T v) => Description?.AcceptableValues is AcceptableValueBase a ? (T)a.Clamp(v) : v;

    string ConfigFile.IEntry.Text => _value switch
    {
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => _value?.ToString() ?? "",
    };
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

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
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
        var v = (T)value;
        if (MinValue.CompareTo(v) > 0) return MinValue;
        if (MaxValue.CompareTo(v) < 0) return MaxValue;
        return v;
    }
}
