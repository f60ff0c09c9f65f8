using System;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CrewAwards;

// A day's round has ended.
[HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.EndOfGame))]
internal static class DayEndPatch
{
    [HarmonyPrefix]
    private static void Prefix()
    {
        try
        {
            Host.OnDayEnd();
            Local.OnDayEnd();
        }
        catch (Exception e) { Plugin.Log.LogError("CrewAwards: day end: " + e); }
    }
}

// The ship has left the moon.
[HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.ShipHasLeft))]
internal static class ShipLeftPatch
{
    [HarmonyPrefix]
    private static void Prefix()
    {
        try { Host.OnShipLeft(); }
        catch (Exception e) { Plugin.Log.LogError("CrewAwards: ship left: " + e); }
    }
}

// Server only. The quota is met; SetNewProfitQuota runs before timesFulfilledQuota
// is incremented, so the closed quota is counted here.
[HarmonyPatch(typeof(TimeOfDay), nameof(TimeOfDay.SetNewProfitQuota))]
internal static class QuotaMetPatch
{
    [HarmonyPrefix]
    private static void Prefix(TimeOfDay __instance)
    {
        if (!__instance.IsServer) return;
        try
        {
            Host.RequestClose("met", __instance.timesFulfilledQuota + 1,
                __instance.profitQuota, __instance.quotaFulfilled);
        }
        catch (Exception e) { Plugin.Log.LogError("CrewAwards: quota met: " + e); }
    }
}

// Server only. The deadline passed unmet and the crew is fired.
[HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.FirePlayersAfterDeadlineClientRpc))]
internal static class FiredEarlyPatch
{
    [HarmonyPrefix]
    private static void Prefix(StartOfRound __instance)
    {
        if (!__instance.IsServer) return;
        try
        {
            var tod = TimeOfDay.Instance;
            Host.RequestClose("fired", 0, tod != null ? tod.profitQuota : 0, tod != null ? tod.quotaFulfilled : 0);
        }
        catch (Exception e) { Plugin.Log.LogError("CrewAwards: fired: " + e); }
    }
}

// Tracks whether the "FIRED" screen is up.
[HarmonyPatch(typeof(HUDManager), nameof(HUDManager.ShowPlayersFiredScreen))]
internal static class FiredScreenPatch
{
    [HarmonyPostfix]
    private static void Postfix(bool show) { Reel.FiredScreenUp = show; }
}

// The saved run is being reset; the open quota closes as "fired".
[HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.ResetSavedGameValues))]
internal static class FiredPatch
{
    [HarmonyPrefix]
    private static void Prefix()
    {
        try
        {
            var tod = TimeOfDay.Instance;
            Host.RequestClose("fired", 0, tod != null ? tod.profitQuota : 0, tod != null ? tod.quotaFulfilled : 0);
        }
        catch (Exception e) { Plugin.Log.LogError("CrewAwards: fired: " + e); }
    }
}

// The game has been saved; ours is saved alongside.
[HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.SaveGame))]
internal static class SavePatch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        try { Host.Save(); }
        catch (Exception e) { Plugin.Log.LogError("CrewAwards: save: " + e); }
    }
}

// The terminal command: AWARDS, AWARDS ALL and AWARDS DEBUG. The reply is shown
// through a node of our own.
[HarmonyPatch(typeof(Terminal), nameof(Terminal.ParsePlayerSentence))]
internal static class TerminalCommand
{
    private static TerminalNode _node;

    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void Postfix(Terminal __instance, ref TerminalNode __result)
    {
        try
        {
            var text = Handle(__instance);
            if (text == null) return;
            if (_node == null)
            {
                _node = ScriptableObject.CreateInstance<TerminalNode>();
                _node.name = "CrewAwardsReply";
                _node.clearPreviousText = true;
                _node.maxCharactersToType = 25;
            }
            _node.displayText = text;
            __result = _node;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("CrewAwards: terminal: " + e);
        }
    }

    // Terminal.screenText holds the whole screen; textAdded says how much the player
    // typed this time, which is the part that names the command. Punctuation is dropped.
    private static string Handle(Terminal term)
    {
        if (term.screenText == null) return null;
        var full = term.screenText.text;
        var tail = full.Substring(full.Length - Mathf.Clamp(term.textAdded, 0, full.Length));
        var toks = new string(tail.Where(c => !char.IsPunctuation(c)).ToArray())
            .Trim().Split(new[] { ' ' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
        if (toks.Length == 0 || toks[0].ToLowerInvariant() != "awards") return null;
        var arg = toks.Length > 1 ? toks[1].Trim().ToLowerInvariant() : "";
        if (arg == "debug") return DebugText() + "\n";
        if (arg == "all")
        {
            var log = Xmas.History(Net.HistoryText);
            return "CREW AWARDS: THIS RUN\n\n" + (string.IsNullOrEmpty(log)
                   ? "No quota has closed yet this run.\n"
                   : log.Replace("\n", "\n\n") + "\n")
                   + "\n";
        }
        var r = AwardsResult.Parse(Net.ResultText);
        if (r == null)
            return "CREW AWARDS\n\nNo awards yet. They're given on the ship monitor when a quota is met.\nAWARDS ALL lists every quota this run.\n\n";
        return r.TerminalText() + "\nAWARDS ALL lists every quota this run.\n\n";
    }

    // The host's own tally, or on a client the last copy the host sent; the quota in
    // progress first, then the most recently closed one.
    internal static string DebugText()
    {
        var sb = new System.Text.StringBuilder("AWARDS DEBUG\n");
        QuotaTally live, last;
        if (Net.IsHost)
        {
            live = Host.Live; last = Host.Last;
            sb.Append("(host)\n");
        }
        else
        {
            live = QuotaTally.Parse(Net.ClientLive);
            last = QuotaTally.Parse(Net.ClientLast);
            sb.Append(live == null ? "(no tally from the host yet; does the host have Crew Awards?)\n"
                                   : "(client: the host's copy as of the last day)\n");
        }
        if (live != null) sb.Append(live.DebugText("QUOTA TALLY"));
        if (last != null) sb.Append(last.DebugText("LAST QUOTA"));
        sb.Append("Your day so far: ").Append(Local.Day.Text()).Append('\n');
        return sb.ToString();
    }
}
