namespace CrewAwards;

internal enum Stat
{
    Damage, DamageSurvived, CloseShaves, Distance, ShipTime, DarkTime, Spent, ScrapAboard,
    Deaths, Kills, Bodies, LastAboard, ScrapLeft, Turns, DaysPresent,
}

internal static class Stats
{
    internal static readonly int Count = System.Enum.GetValues(typeof(Stat)).Length;
    internal static readonly Stat[] Own = { Stat.Damage, Stat.DamageSurvived, Stat.CloseShaves, Stat.Distance, Stat.ShipTime, Stat.DarkTime, Stat.Spent };

    internal static string Label(Stat s) => s switch
    {
        Stat.Damage => "damage",
        Stat.DamageSurvived => "dmg-alive",
        Stat.CloseShaves => "shaves",
        Stat.Distance => "walked-m",
        Stat.ShipTime => "ship-s",
        Stat.DarkTime => "dark-s",
        Stat.Spent => "spent",
        Stat.ScrapAboard => "scrap-in",
        Stat.Deaths => "deaths",
        Stat.Kills => "kills",
        Stat.Bodies => "bodies",
        Stat.LastAboard => "last-in",
        Stat.ScrapLeft => "scrap-left",
        Stat.Turns => "turns",
        Stat.DaysPresent => "days",
        _ => s.ToString(),
    };

    // every player has exactly one key: the steam id, or the username without one
    internal static string KeyOf(GameNetcodeStuff.PlayerControllerB p) =>
        p == null ? null : (p.playerSteamId != 0 ? "s" + p.playerSteamId.ToString(System.Globalization.CultureInfo.InvariantCulture) : "n" + p.playerUsername);

    internal static string F(double v) => System.Math.Abs(v - System.Math.Round(v)) < 0.05
        ? System.Math.Round(v).ToString("0", System.Globalization.CultureInfo.InvariantCulture)
        : v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
}
