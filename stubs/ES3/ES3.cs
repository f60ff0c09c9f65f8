// Stand-in for the Easy Save 3 asset (ES3): keys and values kept in a real file per save name (filePath) inside
// SaveFolder. One entry a line, `key<TAB>value`, with backslash, tab, newline and carriage return escaped, so any
// text comes back exactly as it went in; a key alone on its line holds null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

public static class ES3
{
    // The save folder; tests point it at a temp folder.
    public static string SaveFolder { get; set; } = "saves";

    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    public static T Load<T>(string key, string filePath)
    {
        if (!Read(filePath).TryGetValue(key, out var text)) throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{filePath}\"");
        if (text == null || typeof(T) == typeof(string)) return (T)(object)text;
        return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public static void Save<T>(string key, T value, string filePath)
    {
        var all = Read(filePath);
        all[key] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        Write(filePath, all);
    }

    public static void DeleteKey(string key, string filePath)
    {
        var all = Read(filePath);
        if (all.Remove(key)) Write(filePath, all);
    }

    private static string PathOf(string filePath) => Path.Combine(SaveFolder, filePath);

    private static Dictionary<string, string> Read(string filePath)
    {
        var all = new Dictionary<string, string>();
        var path = PathOf(filePath);
        if (!File.Exists(path)) return all;
        foreach (var line in File.ReadAllText(path, Encoding.UTF8).Split('\n'))
        {
            if (line.Length == 0) continue;
            int tab = line.IndexOf('\t');
            if (tab < 0) all[Unescape(line)] = null;
            else all[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
        }
        return all;
    }

    private static void Write(string filePath, Dictionary<string, string> all)
    {
        var path = PathOf(filePath);
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        var sb = new StringBuilder();
        foreach (var kv in all.OrderBy(kv => kv.Key, StringComparer.Ordinal))
        {
            sb.Append(Escape(kv.Key));
            if (kv.Value != null) sb.Append('\t').Append(Escape(kv.Value));
            sb.Append('\n');
        }
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
    }

    private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

    private static string Unescape(string s)
    {
        var sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c != '\\' || i + 1 == s.Length) { sb.Append(c); continue; }
            char n = s[++i];
            sb.Append(n switch { 't' => '\t', 'n' => '\n', 'r' => '\r', _ => n });
        }
        return sb.ToString();
    }
}
