using System.Collections.Generic;
using System.Linq;
namespace CrewAwards;

internal sealed class Entry
{
    internal string Key, Name;
    internal readonly double[] V = new double[Stats.Count];
    internal double this[Stat s] { get => V[(int)s]; set => V[(int)s] = value; }
}

internal sealed class QuotaTally
{
    internal const int Version = 1;
    internal int QuotaIndex;
    internal int Days;
    internal string Closed = "";
    internal readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();

    internal Entry Get(string key, string name)
    {
        if (!Entries.TryGetValue(key, out Entry e)) Entries[key] = e = new Entry { Key = key, Name = name ?? key };
        if (!string.IsNullOrEmpty(name)) e.Name = name;
        return e;
    }

    internal Entry Get(GameNetcodeStuff.PlayerControllerB p) => p == null ? null : Get(Stats.KeyOf(p), p.playerUsername);

    internal void Add(GameNetcodeStuff.PlayerControllerB p, Stat s, double v)
    {
        Entry e = Get(p); if (e != null) e[s] += v;
    }

    internal void AddAll(QuotaTally o)
    {
        if (o == null) return;
        Days += o.Days;
        foreach (Entry src in o.Entries.Values)
        {
            Entry dst = Get(src.Key, src.Name);
            for (int i = 0; i < Stats.Count; i++) dst.V[i] += src.V[i];
        }
    }

    // One network string, "\n"-separated lines, tab between fields:
    //   CA1|<QuotaIndex>|<Days>|<Closed>
    //   <key> TAB <name> TAB v,v,v ...
    internal string Serialize()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("CA").Append(Version).Append('|').Append(QuotaIndex).Append('|').Append(Days).Append('|').Append(Closed).Append('\n');
        foreach (Entry e in Entries.Values.OrderBy(x => x.Key, System.StringComparer.Ordinal))
        {
            sb.Append(Clean(e.Key)).Append('\t').Append(Clean(e.Name)).Append('\t');
            sb.Append(string.Join(",", e.V.Select(v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture)))).Append('\n');
        }
        return sb.ToString();
    }

    private static string Clean(string s) => (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('|', '/');

    internal static QuotaTally Parse(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        string[] lines = text.Split('\n');
        string[] head = lines[0].Split('|');
        if (head.Length < 4 || head[0] != "CA" + Version) return null;
        var t = new QuotaTally { QuotaIndex = int.Parse(head[1], System.Globalization.CultureInfo.InvariantCulture), Days = int.Parse(head[2], System.Globalization.CultureInfo.InvariantCulture), Closed = head[3] };
        for (int i = 1; i < lines.Length; i++)
        {
            string[] f = lines[i].Split('\t');
            if (f.Length < 3) continue;
            Entry e = t.Get(f[0], f[1]);
            string[] vs = f[2].Split(',');
            for (int j = 0; j < vs.Length && j < Stats.Count; j++)
                e.V[j] = double.Parse(vs[j], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
        }
        return t;
    }

    internal string DebugText(string title)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(title).Append(": quota #").Append(QuotaIndex + 1).Append(", ").Append(Days).Append(Days == 1 ? " day" : " days");
        if (Closed.Length > 0) sb.Append(" (").Append(Closed).Append(')');
        sb.Append('\n');
        if (Entries.Count == 0) sb.Append("  (no one counted yet)\n");
        foreach (Entry e in Entries.Values.OrderBy(x => x.Name, System.StringComparer.Ordinal))
        {
            sb.Append("  ").Append(e.Name).Append('\n').Append("   ");
            int n = 0;
            for (int i = 0; i < Stats.Count; i++)
            {
                sb.Append(' ').Append(Stats.Label((Stat)i)).Append('=').Append(Stats.F(e.V[i]));
                if (++n == 5 && i < Stats.Count - 1) { sb.Append("\n   "); n = 0; }
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }
}

// Counters for the player's own stats, one slot per entry of Stats.Own.
internal sealed class DayCounters
{
    internal readonly double[] V = new double[Stats.Own.Length];      // [Stat.Damage .. Stat.Spent]
    internal double this[Stat s] { get => V[System.Array.IndexOf(Stats.Own, s)]; set => V[System.Array.IndexOf(Stats.Own, s)] = value; }
    internal void Clear() => System.Array.Clear(V, 0, V.Length);
    internal string Text()
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < Stats.Own.Length; i++)
            sb.Append(i == 0 ? "" : " ").Append(Stats.Label(Stats.Own[i])).Append('=').Append(Stats.F(V[i]));
        return sb.ToString();
    }
}
