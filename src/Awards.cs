using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CrewAwards;

// The award catalogue and the picker.
//
// Award winners are crewmates, counted once per in-game name, and all of the math below is over
// crewmates.
//
// main     One award per quota, to whoever brought the most scrap aboard.
// praise   Wholesome stat awards: the bodybag carrier gets a plaque.
// neutral  Quirky but fair awards.
// joke     The ridicule awards.

// One award. Every award has a single stat: the picker takes the top candidates by how far they
// stood out from the rest of the crew.
internal sealed class AwardDef
{
    internal string Id;
    internal string Title;
    internal string Icon;
    internal Kind Kind;
    internal Stat Stat;
    internal double Min;
    // A low-score award asks the opposite question of every other one: who did the least. It only
    // makes sense between full crews, so it uses FullDaysOnly as well.
    internal bool Lowest;
    internal bool FullDaysOnly;
    internal Func<double, string> Line;
}

internal sealed class AwardPick
{
    internal string Id;
    internal AwardDef Def => Awards.ById(Id);
    internal List<string> Names = new();
    internal double Value;
    internal double Standout;

    // Displayed to everyone, so it is built from the crew's names and nothing else.
    internal string NameText => string.Join(" & ", Names);
}

internal sealed class AwardsResult
{
    internal const int Version = 1;
    internal int QuotaIndex;
    internal string Closed = "";
    internal int Days;
    internal int Crew;
    internal int Quota;
    internal int Collected;
    internal bool Solo;
    internal bool Final;       // this is the ending terminal page, not an ordinary quota

    // How many quotas the run reached its end with. Only meaningful on the Final page.
    internal int QuotasMet;
    internal readonly List<AwardPick> Picks = new();

    internal const char NameSep = '\x1f';

    // These cross the network inside the quota terminal text, so the wire format is plain
    // | / newline / tab text a player could type by hand.

    internal string Serialize()
    {
        StringBuilder b = new();
        b.Append("CR").Append(Version).Append('|').Append(QuotaIndex).Append('|').Append(Clean(Closed)).Append('|')
         .Append(Days).Append('|').Append(Crew).Append('|').Append(Solo ? 1 : 0).Append('|').Append(Quota).Append('|')
         .Append(Collected).Append('|').Append(Final ? 1 : 0).Append('|').Append(QuotasMet).Append('\n');
        foreach (AwardPick p in Picks)
            b.Append(p.Id).Append('\t').Append(string.Join(NameSep.ToString(), p.Names.Select(Clean))).Append('\t')
             .Append(p.Value.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
        return b.ToString();
    }

    private static string Clean(string s) => (s ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('|', '/').Replace(NameSep, ' ');

    internal static AwardsResult Parse(string text)
    {
        try
        {
            if (string.IsNullOrEmpty(text)) return null;
            string[] lines = text.Split('\n');
            string[] head = lines[0].Split('|');
            if (head.Length < 8 || head[0] != "CR" + Version) return null;
            AwardsResult r = new()
            {
                QuotaIndex = int.Parse(head[1], CultureInfo.InvariantCulture),
                Closed = head[2],
                Days = int.Parse(head[3], CultureInfo.InvariantCulture),
                Crew = int.Parse(head[4], CultureInfo.InvariantCulture),
                Solo = head[5] == "1",
                Quota = int.Parse(head[6], CultureInfo.InvariantCulture),
                Collected = int.Parse(head[7], CultureInfo.InvariantCulture),
            };
            if (head.Length >= 10)
            {
                r.Final = head[8] == "1";
                r.QuotasMet = int.Parse(head[9], CultureInfo.InvariantCulture);
            }
            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = lines[i].Split('\t');
                if (f.Length >= 3 && Awards.ById(f[0]) != null)
                    r.Picks.Add(new AwardPick
                    {
                        Id = f[0],
                        Names = f[1].Split(NameSep).ToList(),
                        Value = double.Parse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture),
                    });
            }
            return r;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("CrewAwards: could not read an awards result: " + e.Message);
            return null;
        }
    }

    // "QUOTA 7 MISSED, 4 days, 2 crew. Employee of the Quota: ... (...)"
    // This is what goes into the shared run history, so keep it one line per spot.

    internal string HistoryLine()
    {
        AwardPick top = Picks.FirstOrDefault();
        string what = top == null ? "no awards"
            : Solo ? "solo, " + top.Def.Title + ": " + top.Def.Line(top.Value)
            : top.Def.Title + ": " + top.NameText + " (" + top.Def.Line(top.Value) + ")";
        return $"QUOTA {QuotaIndex + 1} {Closed.ToUpperInvariant()}, {Days} {(Days == 1 ? "day" : "days")}, {Crew} crew. {what}";
    }

    internal string TerminalText()
    {
        StringBuilder b = new();
        if (Final)
        {
            // The run's last page: not "you won" and not "quota 12 failed", but everything that is
            // true of the player.
            b.Append("FINAL AWARDS: FIRED AFTER ").Append(QuotasMet).Append(QuotasMet == 1 ? " QUOTA MET\n" : " QUOTAS MET\n");
            b.Append(Days).Append(Days == 1 ? " day, " : " days, ").Append(Crew).Append(Crew == 1 ? " crew\n\n" : " crew\n\n");
            if (Picks.Count == 0) b.Append("Nobody stood out this run.\n");
            foreach (AwardPick p in Picks)
            {
                b.Append("* ").Append(Xmas.Title(p.Def));
                if (!Solo) b.Append(": ").Append(p.NameText);
                b.Append("\n  ").Append(p.Def.Line(p.Value)).Append('\n');
            }
            return b.ToString();
        }
        b.Append(Solo ? "QUOTA REPORT" : "CREW AWARDS").Append(": QUOTA ").Append(QuotaIndex + 1).Append(' ').Append(Closed.ToUpperInvariant()).Append('\n');
        b.Append(Awards.Money(Collected)).Append(" / ").Append(Awards.Money(Quota)).Append(", ").Append(Days)
         .Append(Days == 1 ? " day, " : " days, ").Append(Crew).Append(Crew == 1 ? " crew\n\n" : " crew\n\n");
        if (Picks.Count == 0) b.Append("Nobody stood out this quota.\n");
        foreach (AwardPick p in Picks)
        {
            b.Append("* ").Append(Xmas.Title(p.Def));
            if (!Solo) b.Append(": ").Append(p.NameText);
            b.Append("\n  ").Append(p.Def.Line(p.Value)).Append('\n');
        }
        return b.ToString();
    }
}

internal static class Awards
{
    internal static readonly AwardDef[] All =
    {
        new() { Id = "employee", Title = "Employee of the Quota", Icon = "star", Kind = Kind.Main, Stat = Stat.ScrapAboard, Min = 1,
            Line = v => Money(v) + " of scrap brought aboard" },
        new() { Id = "hardhat", Title = "Hard Hat", Icon = "helmet", Kind = Kind.Praise, Stat = Stat.DamageSurvived, Min = 40,
            Line = v => "Took " + N(v) + " damage and lived" },
        new() { Id = "exterminator", Title = "Exterminator", Icon = "crosshair", Kind = Kind.Praise, Stat = Stat.Kills, Min = 1,
            Line = v => Times(v, "Killed a monster", "Killed {0} monsters") },
        new() { Id = "bodybag", Title = "Body Bag", Icon = "cross", Kind = Kind.Praise, Stat = Stat.Bodies, Min = 1,
            Line = v => Times(v, "Carried a crewmate home", "Carried {0} crewmates home") },
        new() { Id = "lastout", Title = "Last One Out", Icon = "door", Kind = Kind.Praise, Stat = Stat.LastAboard, Min = 1,
            Line = v => Times(v, "Last aboard before takeoff", "Last aboard before takeoff {0} times") },
        new() { Id = "closeshave", Title = "Close Shave", Icon = "heart", Kind = Kind.Praise, Stat = Stat.CloseShaves, Min = 1,
            Line = v => Times(v, "Dropped below 20 HP and lived", "Dropped below 20 HP and lived, {0} times") },
        new() { Id = "marathon", Title = "Marathon", Icon = "boot", Kind = Kind.Neutral, Stat = Stat.Distance, Min = 300,
            Line = v => v >= 1000 ? "Walked " + (v / 1000).ToString("0.0", CultureInfo.InvariantCulture) + " km" : "Walked " + N(v) + " m" },
        new() { Id = "bigspender", Title = "Big Spender", Icon = "coin", Kind = Kind.Neutral, Stat = Stat.Spent, Min = 60,
            Line = v => "Spent " + Money(v) + " at the terminal" },
        new() { Id = "paranoid", Title = "Paranoid", Icon = "eye", Kind = Kind.Neutral, Stat = Stat.Turns, Min = 20,
            Line = v => "Looked over their shoulder " + N(v) + " times" },
        new() { Id = "lightsout", Title = "Lights Out", Icon = "bulb", Kind = Kind.Neutral, Stat = Stat.DarkTime, Min = 60,
            Line = v => Minutes(v) + " inside with no light" },
        new() { Id = "shipscat", Title = "Ship's Cat", Icon = "cat", Kind = Kind.Joke, Stat = Stat.ShipTime, Min = 120,
            Line = v => Minutes(v) + " on the ship while landed" },
        new() { Id = "frequentflier", Title = "Frequent Flier", Icon = "skull", Kind = Kind.Joke, Stat = Stat.Deaths, Min = 1,
            Line = v => Times(v, "Died once", "Died {0} times") },
        new() { Id = "butterfingers", Title = "Butterfingers", Icon = "box", Kind = Kind.Joke, Stat = Stat.ScrapLeft, Min = 30,
            Line = v => Money(v) + " of scrap left behind on moons" },
        new() { Id = "tourist", Title = "Tourist", Icon = "camera", Kind = Kind.Joke, Stat = Stat.ScrapAboard, Min = 50, Lowest = true, FullDaysOnly = true,
            Line = v => "Only " + Money(v) + " of scrap brought aboard" },
    };

    internal static AwardDef ById(string id) => All.FirstOrDefault(a => a.Id == id);

    // Money and distance are shown as whole units.
    private static string N(double v) => Math.Round(v).ToString("N0", CultureInfo.InvariantCulture);
    internal static string Money(double v) => "$" + N(v);
    private static string Times(double v, string one, string many) => Math.Round(v) == 1 ? one : string.Format(many, N(v));
    private static string Minutes(double s) => s >= 90 ? (s / 60).ToString("0", CultureInfo.InvariantCulture) + " minutes" : N(s) + " seconds";

    internal const int MaxCards = 6;
    internal const int MaxPerPlayer = 2;
    internal const int MaxJokes = 2;
    internal const int SoloCount = 3;

    // Turns a QuotaTally (per-name sums, built by the host) into the picks.
    internal static AwardsResult Pick(QuotaTally t, int quota, int collected)
    {
        AwardsResult r = new() { QuotaIndex = t.QuotaIndex, Closed = t.Closed, Days = t.Days, Quota = quota, Collected = collected };

        // Candidates are the crewmates who were present for the quota's work. If nobody was marked
        // present, everybody is on an equal footing.
        List<Entry> on = t.Entries.Values.Where(e => e[Stat.DaysPresent] > 0).ToList();
        if (on.Count == 0) on = t.Entries.Values.ToList();

        r.Crew = on.Count;
        if (on.Count == 0) return r;

        if (on.Count == 1)
        {
            r.Solo = true;

            // On a solo terminal the page is about you, not about a competition against an empty
            // seat. Magnitude rules: the most relevant thing you did that was well above zero.
            Entry me = on[0];
            foreach ((AwardDef d, double v) in All.Where(a => !a.Lowest)
                                                  .Select(a => (a, v: me[a.Stat]))
                                                  .Where(x => x.v >= x.a.Min)
                                                  .OrderByDescending(x => x.v / Math.Max(1e-6, x.a.Min))
                                                  .Take(SoloCount))
                r.Picks.Add(new AwardPick { Id = d.Id, Names = { me.Name }, Value = v, Standout = v / d.Min });
            return r;
        }

        List<AwardPick> candidates = new();

        foreach (AwardDef a in All)
        {
            // The low-score award is about everybody's numbers, so it cannot sit on a half-day visit.
            List<Entry> pool = a.FullDaysOnly
                ? on.Where(e => e[Stat.DaysPresent] >= t.Days).ToList()
                : on;
            if (pool.Count < 2) continue;   // one crewmate cannot stand out from themselves

            var values = pool.Select(e => (e, v: e[a.Stat])).ToList();
            double best = a.Lowest ? values.Min(x => x.v) : values.Max(x => x.v);
            List<(Entry e, double v)> who = values.Where(x => Math.Abs(x.v - best) < 1e-6).ToList();
            if (who.Count == values.Count) continue;            // everybody is equal, nobody earned it

            // Standout is the margin over the runner-up (below it, for the low-score award), measured
            // against the crew's average, so the best award can be shown against everything else.
            List<double> rest = values.Where(x => Math.Abs(x.v - best) >= 1e-6).Select(x => x.v).ToList();
            double next = a.Lowest ? rest.Min() : rest.Max();
            double gap = a.Lowest ? next - best : best - next;
            if (a.Lowest ? gap < a.Min : best < a.Min) continue;

            double avg = values.Average(x => x.v);
            candidates.Add(new AwardPick
            {
                Id = a.Id,
                Value = best,
                Standout = gap / Math.Max(1, avg),
                Names = who.Select(x => x.e.Name).OrderBy(n => n, StringComparer.Ordinal).ToList(),
            });
        }

        // Employee of the Quota stays in the main slot whenever it was earned. Otherwise the page
        // fills from the most distinctive results, with players and jokes capped so six cards stay
        // diverse even in crews with stacked awards.
        Dictionary<string, int> count = new();
        int jokes = 0;
        void Take(AwardPick p)
        {
            r.Picks.Add(p);
            foreach (string n in p.Names) count[n] = count.TryGetValue(n, out int c) ? c + 1 : 1;
            if (p.Def.Kind == Kind.Joke) jokes++;
        }

        AwardPick main = candidates.FirstOrDefault(p => p.Id == "employee");
        if (main != null) Take(main);

        foreach (AwardPick p in candidates.Where(p => p.Id != "employee").OrderByDescending(p => p.Standout).ThenBy(p => Array.IndexOf(All, p.Def)))
        {
            if (r.Picks.Count >= MaxCards) break;
            if (p.Def.Kind == Kind.Joke && jokes >= MaxJokes) continue;
            if (p.Names.Any(n => count.TryGetValue(n, out int c) && c >= MaxPerPlayer)) continue;
            Take(p);
        }

        return r;
    }
}
