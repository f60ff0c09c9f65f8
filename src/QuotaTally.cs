/*
 * Holds one quota's per-player totals and reads and writes them in a small text format. Each Entry
 * is a row of doubles indexed by Stat, found or created through Get under the key from
 * Stats.KeyOf; Add and AddAll only add to these values. Serialize writes a header line and one
 * tab-separated row per player, and Parse rebuilds a tally from that text, rejecting any other
 * header. DayCounters is the smaller client-side array for the Own stats alone, cleared between
 * days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CrewAwards;

/// <summary>One player's numbers down the days. Kept by Steam id, or by name where there is none.</summary>
internal sealed class Entry
{
    internal string Key;
    internal string Name;
    internal readonly double[] V = new double[Stats.Count];
    internal double this[Stat s] { get => V[(int)s]; set => V[(int)s] = value; }
}

/// <summary>A quota's record. Also what a save reads and writes: the numbers go by position, in Stat's order, so an
/// older build's shorter row reads as a prefix.</summary>
internal sealed class QuotaTally
{
    internal const int Version = 1;

    internal string Closed = "";
    internal int QuotaIndex;
    internal int Days;
    internal readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();

    internal Entry Get(string key, string name)
    {
        // The first sighting of a key creates the entry; a null name falls back to the key so the
        // readout never shows a blank.
        if (!Entries.TryGetValue(key, out var e)) Entries[key] = e = new Entry { Key = key, Name = name ?? key };
        // A null or empty name never overwrites a stored one.
        if (!string.IsNullOrEmpty(name)) e.Name = name; // keep the newest spelling
        return e;
    }

    internal Entry Get(GameNetcodeStuff.PlayerControllerB p) =>
        p == null ? null : Get(Stats.KeyOf(p), p.playerUsername);

    internal void Add(GameNetcodeStuff.PlayerControllerB p, Stat s, double v)
    {
        var e = Get(p);
        // A null player yields no entry, and the value is dropped.
        if (e != null) e[s] += v;
    }

    /// <summary>Fold another tally's totals into this one. Names from the other tally win on a key collision, which
    /// only means two tallies disagreed about a spelling.</summary>
    internal void AddAll(QuotaTally o)
    {
        if (o == null) return;
        // Days add up, but QuotaIndex and Closed remain this tally's own.
        Days += o.Days;
        foreach (var p in o.Entries.Values)
        {
            var e = Get(p.Key, p.Name);
            for (int i = 0; i < Stats.Count; i++) e.V[i] += p.V[i];
        }
    }

    // --- the file -------------------------------------------------------------------------------
    // Plain text, no serializer dependency: what is in it is in it, and a bug report can paste it.

    internal string Serialize()
    {
        var sb = new StringBuilder();
        // The header is CA and the version, then the index, the days and the closed text,
        // separated by bars, for example CA1|2|3|text.
        sb.Append("CA").Append(Version).Append('|').Append(QuotaIndex).Append('|').Append(Days).Append('|').Append(Clean(Closed)).Append('\n');
        // Rows are sorted by key with ordinal comparison, so the same tally always produces the
        // same text.
        foreach (var e in Entries.Values.OrderBy(x => x.Key, StringComparer.Ordinal))
        {
            sb.Append(Clean(e.Key)).Append('\t').Append(Clean(e.Name)).Append('\t');
            // The R format writes each double so that parsing it returns exactly the same value.
            sb.Append(string.Join(",", e.V.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            sb.Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Tabs and newlines would split fields or rows when read back, so they become spaces; a null
    /// becomes empty.
    /// </summary>
    private static string Clean(string s) => (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('|', '/');

    internal static QuotaTally Parse(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var lines = text.Split('\n');
        var head = lines[0].Split('|');
        // Empty text, fewer than four header fields or any version other than the current one
        // gives null; a badly formed number in the header throws from int.Parse.
        if (head.Length < 4 || head[0] != "CA" + Version) return null; // another format: not read
        var t = new QuotaTally { QuotaIndex = int.Parse(head[1], CultureInfo.InvariantCulture),
                                Days = int.Parse(head[2], CultureInfo.InvariantCulture), Closed = head[3] };
        for (int i = 1; i < lines.Length; i++)
        {
            var f = lines[i].Split('\t');
            // Blank lines, including the one left after the final newline, have fewer than three
            // fields and are skipped.
            if (f.Length < 3) continue;
            var e = t.Get(f[0], f[1]);
            var v = f[2].Split(',');
            // Fewer numbers, a prefix (an older build);
            for (int k = 0; k < v.Length && k < Stats.Count; k++) e.V[k] = double.Parse(v[k], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        return t;
    }

    // --- the debug readout ------------------------------------------------------------------------

    internal string DebugText(string title)
    {
        var sb = new StringBuilder();
        // QuotaIndex counts from zero, so index 0 reads as quota #1.
        sb.Append(title).Append(": quota #").Append(QuotaIndex + 1).Append(", ").Append(Days).Append(Days == 1 ? " day" : " days");
        if (Closed.Length > 0) sb.Append(" (").Append(Closed).Append(')');
        sb.Append('\n');
        if (Entries.Count == 0) sb.Append("  (no one counted yet)\n");
        foreach (var e in Entries.Values.OrderBy(x => x.Name, StringComparer.Ordinal))
        {
            sb.Append("  ").Append(e.Name).Append('\n').Append("   ");
            int n = 0;
            for (int i = 0; i < Stats.Count; i++)
            {
                sb.Append(' ').Append(Stats.Label((Stat)i)).Append('=').Append(Stats.F(e.V[i]));
                // Wraps after every fifth stat unless it was the last, so the fifteen stats print
                // as three rows of five with no empty row after them.
                if (++n == 5 && i < Stats.Count - 1) { sb.Append("\n   "); n = 0; }
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }
}

/// <summary>Today's in-flight numbers on a client. Gone when the day is sent home.</summary>
internal sealed class DayCounters
{
    internal readonly double[] V = new double[Stats.Own.Length];
    /// <summary>
    /// Only the stats in Stats.Own have a slot; any other stat gives index -1, and the array access
    /// throws.
    /// </summary>
    internal double this[Stat s] { get => V[Array.IndexOf(Stats.Own, s)]; set => V[Array.IndexOf(Stats.Own, s)] = value; }
    internal void Clear() => Array.Clear(V, 0, V.Length);
    internal string Text()
    {
        var sb = new StringBuilder();
        for (int i = 0; i < Stats.Own.Length; i++) sb.Append(i == 0 ? "" : " ").Append(Stats.Label(Stats.Own[i])).Append('=').Append(Stats.F(V[i]));
        return sb.ToString();
    }
}
