/*
 * Names the per-player numbers that a quota keeps, gives each one a short label for readouts,
 * builds the key a player's tally is filed under, and formats numbers for display. The enum's
 * order is also the order of the saved columns and of the tally arrays. Own fixes which stats a
 * client counts itself and where they sit in DayCounters.
 */
using System;
using System.Globalization;

namespace CrewAwards;

/// <summary>One number kept per player per quota. Every award reads one of these, so the ceremony and the history can
/// never disagree about a tally.</summary>
internal enum Stat
{
    // Each client counts these through the day (Stats.Own).
    Damage,         // what they took
    DamageSurvived, // of it, while still alive: `dmg-alive`
    CloseShaves,    // `shaves`
    Distance,       // metres walked: `walked-m`
    ShipTime,       // seconds: `ship-s`
    DarkTime,       // seconds: `dark-s`
    Spent,          // paid out at the terminal

    /// <summary>
    /// A new stat goes after the last one. Saved rows are read by position, so inserting one would
    /// shift every later column of an older save.
    /// </summary>
    ScrapAboard,    // `scrap-in`
    Deaths,         // times they were dead
    Kills,
    Bodies,
    LastAboard,     // `last-in`
    ScrapLeft,      // `scrap-left`
    Turns,          // `turns`
    DaysPresent,    // `days`
}

internal static class Stats
{
    internal static readonly int Count = Enum.GetValues(typeof(Stat)).Length;

    /// <summary>What a client counts itself, in DayCounters' order.</summary>
    internal static readonly Stat[] Own = { Stat.Damage, Stat.DamageSurvived, Stat.CloseShaves, Stat.Distance, Stat.ShipTime, Stat.DarkTime, Stat.Spent };

    /// <summary>
    /// Used by the debug readout and by DayCounters.Text; a value missing from the switch falls
    /// back to its enum name.
    /// </summary>
    internal static string Label(Stat s)
    {
        switch (s)
        {
            case Stat.Damage: return "damage";
            case Stat.DamageSurvived: return "dmg-alive";
            case Stat.CloseShaves: return "shaves";
            case Stat.Distance: return "walked-m";
            case Stat.ShipTime: return "ship-s";
            case Stat.DarkTime: return "dark-s";
            case Stat.Spent: return "spent";
            case Stat.ScrapAboard: return "scrap-in";
            case Stat.Deaths: return "deaths";
            case Stat.Kills: return "kills";
            case Stat.Bodies: return "bodies";
            case Stat.LastAboard: return "last-in";
            case Stat.ScrapLeft: return "scrap-left";
            case Stat.Turns: return "turns";
            case Stat.DaysPresent: return "days";
            default: return s.ToString();
        }
    }

    /// <summary>The Steam id where there is one, the name where there is not.</summary>
    internal static string KeyOf(GameNetcodeStuff.PlayerControllerB p)
    {
        if (p == null) return null;
        // A Steam id of 0 means there is none, so the name is used instead. The s and n prefixes
        // keep an id and a name that happen to be the same text, such as s76 and n76, from sharing
        // a key.
        if (p.playerSteamId == 0) return "n" + p.playerUsername;
        return "s" + p.playerSteamId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Whole numbers without a decimal, the rest to one place.</summary>
    internal static string F(double v) =>
        Math.Abs(v - Math.Round(v)) < .05
            ? Math.Round(v).ToString("0", CultureInfo.InvariantCulture)
            : v.ToString("0.0", CultureInfo.InvariantCulture);
}
