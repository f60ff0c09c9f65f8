using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using Unity.Netcode;

namespace CrewAwards;

// Everything CrewAwards keeps: the running account that lives from quota to
// quota, the close when a quota is met or the crew is fired, the end of a day,
// and the save.
//
// The counters live on the host. Each modded client sends its own day tally
// once the day ends; the host merges them and pushes the result back. A client
// that never reports is given up on after TallyWait seconds.
//
// The save is the host's current save file. Nothing is saved while no save
// file is set, nor into the challenge file.
internal static class Host
{
    internal const string SaveKeyLive   = "CrewAwards.Tally";
    internal const string SaveKeyLast   = "CrewAwards.LastQuota";
    internal const string SaveKeyResult = "CrewAwards.LastAwards";
    internal const string SaveKeyHistory = "CrewAwards.History";
    internal const string SaveKeyRun    = "CrewAwards.Run";
    internal const int HistoryMax = 40;
    internal const float TallyWait = 10f;    // seconds to wait for each client's day tally
    internal const float KillCredit = 10f;   // seconds: how long a hit still earns the kill when the creature dies
    internal const float CloseShaveConfirm = 5f;

    internal static QuotaTally Live = new();
    internal static QuotaTally Run = new();
    internal static QuotaTally Last;

    // last awards and the running history, saved with the tally
    static float _firedAt = -1000f;   // the last firing, so a repeat of it is ignored
    internal static string LastResult = "";
    internal static string History = "";

    // set once the host has read the save
    internal static bool Loaded;

    static string _closeReason;
    static int _closeNextIndex, _closeQuota, _closeCollected;
    static readonly HashSet<ulong> Waiting = new();
    static float _waitUntil = -1f;

    // connected clients that run CrewAwards; everyone else takes no tally turn
    internal static readonly HashSet<ulong> Modded = new();

    internal static bool IsHost => Net.IsHost;

    static string SaveFile => GameNetworkManager.Instance ? GameNetworkManager.Instance.currentSaveFileName : null;

    static bool CanSave => SaveFile != null && SaveFile != "LCChallengeFile";

    internal static void Log(string s) { Plugin.Log.LogInfo("CrewAwards: " + s); }

    // ---- session lifecycle ------------------------------------------------

    internal static void OnSessionStart()
    {
        Waiting.Clear(); _waitUntil = -1f; _closeReason = null; Modded.Clear();
        ResetDay();
        Live = new QuotaTally(); Last = null;
        Run = new QuotaTally();
        Loaded = false;
        LastResult = ""; History = ""; _firedAt = -1000f;

        if (!IsHost) return;       // clients get the host's numbers over Net

        int towardsQuota = TimeOfDay.Instance ? TimeOfDay.Instance.timesFulfilledQuota : 0;
        Live = LoadTally(SaveKeyLive);
        if (Live == null)
        {
            Live = new QuotaTally { QuotaIndex = towardsQuota };
            Log($"no saved tally; quota #{towardsQuota + 1} starts empty");
        }
        else if (Live.QuotaIndex != towardsQuota)
        {
            // the counters belong to another quota; drop them rather than
            // carry them into this one
            Log($"saved tally is for quota #{Live.QuotaIndex + 1} but the save is on quota #{towardsQuota + 1}; starting empty");
            Live = new QuotaTally { QuotaIndex = towardsQuota };
        }
        else Log($"loaded the saved tally: quota #{towardsQuota + 1}, {Live.Days} days, {Live.Entries.Count} players");

        Last = LoadTally(SaveKeyLast);
        LastResult = LoadString(SaveKeyResult);
        History = LoadString(SaveKeyHistory);
        Run = LoadTally(SaveKeyRun) ?? new QuotaTally();
        // a run never outlives its save: if the save is back on quota #1 the
        // run tally belongs to another run, whatever the key says
        if (towardsQuota == 0 && Run.QuotaIndex > 0)
        {
            Log("the save is back on quota #1; the run tally starts empty");
            Run = new QuotaTally();
        }
        Loaded = true;
        Plaque.Show(AwardsResult.Parse(LastResult));
        if (Plugin.LogTally.Value) Log("tally on load\n" + Live.DebugText("QUOTA TALLY"));
    }

    static QuotaTally LoadTally(string key)
    {
        try { return CanSave && ES3.KeyExists(key, SaveFile) ? QuotaTally.Parse(ES3.Load<string>(key, SaveFile)) : null; }
        catch (Exception e) { Plugin.Log.LogWarning($"CrewAwards: could not read {key}: {e.Message}"); return null; }
    }

    static string LoadString(string key)
    {
        try { return CanSave && ES3.KeyExists(key, SaveFile) ? ES3.Load<string>(key, SaveFile) ?? "" : ""; }
        catch (Exception e) { Plugin.Log.LogWarning($"CrewAwards: could not read {key}: {e.Message}"); return ""; }
    }

    internal static void Save()
    {
        if (!IsHost || !Loaded || !CanSave) return;
        try
        {
            ES3.Save(SaveKeyLive, Live.Serialize(), SaveFile);
            if (Last != null) ES3.Save(SaveKeyLast, Last.Serialize(), SaveFile);
            ES3.Save(SaveKeyResult, LastResult ?? "", SaveFile);
            ES3.Save(SaveKeyHistory, History ?? "", SaveFile);
            ES3.Save(SaveKeyRun, Run.Serialize(), SaveFile);
        }
        catch (Exception e) { Plugin.Log.LogWarning($"CrewAwards: save failed: {e.Message}"); }
    }

    // test tool: wipe the account, back to an empty quota and no awards
    internal static void ResetForTest()
    {
        int towardsQuota = TimeOfDay.Instance ? TimeOfDay.Instance.timesFulfilledQuota : 0;
        Live = new QuotaTally { QuotaIndex = towardsQuota };
        Last = null; LastResult = ""; History = "";
        Run = new QuotaTally();
        if (CanSave) { try { foreach (string k in new[] { SaveKeyLive, SaveKeyLast, SaveKeyResult, SaveKeyHistory, SaveKeyRun }) ES3.DeleteKey(k, SaveFile); } catch { } }
        Save();
        Net.BroadcastTally();
    }

    // ---- per-day attribution ----------------------------------------------

    // the player slot that last held each item, in hand or in an inventory slot
    static readonly Dictionary<GrabbableObject, int> Holder = new();
    static readonly Dictionary<EnemyAI, (int who, float t)> LastHit = new();  // every hit on a creature, for kill credit
    static readonly HashSet<EnemyAI> DeadSeen = new();                        // creatures already booked as dead this day
    static bool[]  _prevDead = new bool[0], _prevIn = new bool[0];
    static float[] _boardTime = new float[0];
    static float _nextHolderScan;
    static float _landTime;
    static bool _wasLanded, _leftDone;

    static void ResetDay()
    {
        Holder.Clear(); LastHit.Clear(); DeadSeen.Clear(); _leftDone = false;
    }

    static PlayerControllerB[] Players => StartOfRound.Instance ? StartOfRound.Instance.allPlayerScripts : null;

    internal static PlayerControllerB PlayerOf(ulong clientId)
    {
        var s = StartOfRound.Instance;
        if (!s) return null;
        return s.ClientPlayerList != null && s.ClientPlayerList.TryGetValue(clientId, out int slot) && slot >= 0 && slot < s.allPlayerScripts.Length
            ? s.allPlayerScripts[slot] : null;
    }

    internal static void Tick()
    {
        if (!IsHost || !Loaded) return;
        var s = StartOfRound.Instance;
        var players = Players;
        if (!s || players == null) return;
        if (_prevDead.Length != players.Length)
        {
            _prevDead = new bool[players.Length];
            _prevIn = new bool[players.Length];
            _boardTime = new float[players.Length];
        }

        float now = Time.time;
        bool landed = s.shipHasLanded;
        if (landed && !_wasLanded)
        {
            // a fresh landing: the day's counters start at zero, and who is
            // already sitting in the ship when that happens is already home
            ResetDay();
            _landTime = now;
            for (int i = 0; i < players.Length; i++)
            {
                _boardTime[i] = -1f;
                _prevIn[i] = players[i] != null && players[i].isInHangarShipRoom;
            }
        }
        _wasLanded = landed;

        for (int i = 0; i < players.Length; i++)
        {
            var p = players[i];
            if (!p) continue;
            bool dead = p.isPlayerDead;

            // deaths, on the flag edge, never while in orbit
            if (dead && !_prevDead[i] && !s.inShipPhase) { Live.Add(p, Stat.Deaths, 1); Log($"death: {p.playerUsername}"); }
            _prevDead[i] = dead;

            bool inShip = p.isInHangarShipRoom && !dead;

            // boarding stamps, for the last-aboard award; only taken while on a moon
            if (!s.inShipPhase && inShip && !_prevIn[i] && p.isPlayerControlled) _boardTime[i] = now;
            _prevIn[i] = inShip;
        }

        // who holds what, by inventory slot or in hand
        if (now >= _nextHolderScan && !s.inShipPhase)
        {
            _nextHolderScan = now + 0.2f;
            for (int i = 0; i < players.Length; i++)
            {
                var p = players[i];
                if (!p || !p.isPlayerControlled) continue;
                if (p.ItemSlots != null)
                    foreach (var g in p.ItemSlots)
                        if (g) Holder[g] = i;
                if (p.currentlyHeldObjectServer) Holder[p.currentlyHeldObjectServer] = i;
            }

            // kill credit: a creature found dead goes to whoever hit it last,
            // if that hit was within KillCredit seconds
            RoundManager rm = RoundManager.Instance;
            if (rm && rm.SpawnedEnemies != null)
                foreach (var e in rm.SpawnedEnemies)
                {
                    if (!e || !e.isEnemyDead || !DeadSeen.Add(e)) continue;
                    if (LastHit.TryGetValue(e, out var h) && now - h.t <= KillCredit && h.who >= 0 && h.who < players.Length)
                    { Live.Add(players[h.who], Stat.Kills, 1); Log($"kill: {e.enemyType?.enemyName} by {players[h.who].playerUsername}"); }
                    else Log($"enemy died with no player hit in the last {KillCredit:F0} s: {e.enemyType?.enemyName}");
                }
        }

        // the day is done once every awaited client reported, or the wait ran out
        if (_waitUntil > 0f && (Waiting.Count == 0 || Time.realtimeSinceStartup >= _waitUntil))
        {
            if (Waiting.Count > 0) Log($"no day tally from {Waiting.Count} client(s) after {TallyWait:F0} s; their own counters for the day are lost");
            Waiting.Clear(); _waitUntil = -1f;
            DayDone();
        }

        // a close held back for the day's tallies runs now
        if (_closeReason != null && _waitUntil < 0f) DoClose();
    }

    // ---- hit attribution and kill credit ----------------------------------

    // the last player slot to hit a creature, and when
    internal static void OnHit(EnemyAI e, int playerWhoHit)
    {
        if (!IsHost || !e || playerWhoHit < 0) return;
        LastHit[e] = (playerWhoHit, Time.time);
    }

    // ---- counting events ---------------------------------------------------

    // scrap carried into or out of the ship; persisted items do not count
    internal static void OnElevator(PlayerControllerB p, GrabbableObject g, bool wasIn, bool persisted)
    {
        if (!IsHost || !Loaded || !g || !p || persisted || wasIn == g.isInShipRoom) return;
        int v = g.scrapValue;
        Live.Add(p, Stat.ScrapAboard, g.isInShipRoom ? v : -v);
        Log($"scrap {(g.isInShipRoom ? "aboard" : "taken out")}: {g.itemProperties?.itemName} ${v} by {p.playerUsername}");
    }

    internal static void OnShipLeft()
    {
        if (!IsHost || !Loaded || _leftDone) return;
        _leftDone = true;
        var s = StartOfRound.Instance;
        var players = Players;
        if (!s || players == null) return;

        // last aboard: the latest to board since landing, among at least two
        // living players in the ship
        int heir = -1;
        float heirTime = -1f;
        int aboard = 0;
        for (int i = 0; i < players.Length; i++)
        {
            var p = players[i];
            if (!p || !p.isPlayerControlled || p.isPlayerDead || !p.isInHangarShipRoom) continue;
            aboard++;
            if (_boardTime[i] > heirTime) { heirTime = _boardTime[i]; heir = i; }
        }
        if (aboard >= 2 && heir >= 0 && heirTime > _landTime)
        { Live.Add(players[heir], Stat.LastAboard, 1); Log($"last aboard: {players[heir].playerUsername} ({aboard} aboard)"); }

        // left scrap: every item of value outside the ship that someone held
        // this day goes to whoever held it last
        var desk = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
        foreach (var g in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
        {
            if (!g || !Holder.TryGetValue(g, out int h) || h < 0 || h >= players.Length) continue;

            // a body in the ship counts for whoever last held it, unless it is their own
            if (g is RagdollGrabbableObject rg)
            {
                var bodyInfo = rg.ragdoll;
                if ((g.isInShipRoom || (bodyInfo && bodyInfo.isInShip))
                    && bodyInfo && bodyInfo.playerScript != players[h])
                { Live.Add(players[h], Stat.Bodies, 1); Log($"body home: {bodyInfo.playerScript?.playerUsername} carried by {players[h].playerUsername}"); }
                continue;
            }

            // scrap held by someone in the ship, or lying on the sell desk,
            // is not left behind
            if (!g.itemProperties || !g.itemProperties.isScrap || g.scrapValue <= 0 || g.deactivated || g.isInShipRoom || g.isInElevator) continue;
            if (g.isHeld && g.playerHeldBy && g.playerHeldBy.isInHangarShipRoom) continue;
            if (desk && g.transform.parent == desk.deskObjectsContainer.transform) continue;
            Live.Add(players[h], Stat.ScrapLeft, g.scrapValue);
            Log($"left behind: {g.itemProperties.itemName} ${g.scrapValue}, last held by {players[h].playerUsername}");
        }
    }

    // end of a day, host only: presence and turns, then wait for the clients'
    // day tallies
    internal static void OnDayEnd()
    {
        if (!IsHost || !Loaded) return;
        var s = StartOfRound.Instance;
        var players = Players;

        Live.Days++;
        for (int i = 0; i < players.Length; i++)
        {
            var p = players[i];
            if (!p) continue;
            if (p.isPlayerControlled || p.isPlayerDead)
            {
                Live.Add(p, Stat.DaysPresent, 1);
                Live.Add(p, Stat.Turns, s.gameStats.allPlayerStats[i].turnAmount);
            }
        }

        // only clients known to run CrewAwards are waited for, at most
        // TallyWait seconds
        Waiting.Clear();
        foreach (var id in Net.NM.ConnectedClientsIds)
            if (id != NetworkManager.ServerClientId && Modded.Contains(id)) Waiting.Add(id);
        _waitUntil = Time.realtimeSinceStartup + TallyWait;
        Log($"day {Live.Days} over; waiting for {Waiting.Count} client tally(s)");
    }

    // a client's day tally, merged into the host's counters
    internal static void OnDayTally(ulong sender, PlayerControllerB p, double[] v)
    {
        if (!IsHost || !Loaded || !p) return;
        var e = Live.Get(p);
        for (int i = 0; i < Stats.Own.Length && i < v.Length; i++) e[Stats.Own[i]] += v[i];
        Waiting.Remove(sender);
        Log($"day tally from {p.playerUsername}: {string.Join(" ", Stats.Own.Select((s, i) => $"{Stats.Label(s)}={Stats.F(i < v.Length ? v[i] : 0)}"))}");
    }

    static void DayDone()
    {
        Save();
        Net.BroadcastTally();
        if (Plugin.LogTally.Value) Log("tally after the day\n" + Live.DebugText("QUOTA TALLY"));
    }

    // ---- the close and the awards ------------------------------------------

    // the quota closed, met or fired
    internal static void RequestClose(string reason, int nextIndex, int quota, int collected)
    {
        if (!IsHost || !Loaded) return;
        if (reason == "fired")
        {
            // a second firing within two minutes is the same one
            if (Time.realtimeSinceStartup - _firedAt < 120f) return;
            _firedAt = Time.realtimeSinceStartup;
        }
        _closeReason = reason;
        _closeNextIndex = nextIndex;
        _closeQuota = quota;
        _closeCollected = collected;
        if (_waitUntil >= 0f) Log($"quota {reason}: closing once the day's tallies are in");
        else DoClose();
    }

    // host, after the waiting has finished
    private static void DoClose()
    {
        Live.Closed = _closeReason;
        Last = Live;
        Live = new QuotaTally { QuotaIndex = _closeNextIndex };
        Log($"quota closed ({_closeReason}); the next tally is quota #{_closeNextIndex + 1}");
        if (Plugin.LogTally.Value) Log("closed quota\n" + Last.DebugText("LAST QUOTA"));

        bool met = _closeReason == "met";
        _closeReason = null;

        var quota = Awards.Pick(Last, _closeQuota, _closeCollected);
        var finalRun = quota;
        if (met)
        {
            // the closed quota joins the run tally
            Run.AddAll(Last);
            Run.QuotaIndex++;
        }
        else
        {
            // fired: the run's final awards over every quota of the run,
            // then the run tally starts over
            var sum = new QuotaTally { QuotaIndex = Last.QuotaIndex, Closed = "fired" };
            sum.AddAll(Run); sum.AddAll(Last);
            finalRun = Awards.Pick(sum, _closeQuota, _closeCollected);
            finalRun.Final = true;
            finalRun.QuotasMet = Run.QuotaIndex;
            Log($"final awards for the run: {Run.QuotaIndex} quota(s) met, {sum.Days} days");
            Run = new QuotaTally();
        }

        LastResult = finalRun.Serialize();
        // a history that ended in a firing starts over
        var lines = (History ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (lines.Count > 0 && lines[^1].Contains(" FIRED,")) lines.Clear();
        lines.Add(quota.HistoryLine());
        if (lines.Count > HistoryMax) lines.RemoveRange(0, lines.Count - HistoryMax);
        History = string.Join("\n", lines);
        Log("awards picked:\n" + finalRun.TerminalText());
        Save();
        Net.BroadcastTally();
        Net.BroadcastAwards(true);
        Reel.Queue(finalRun);
    }
}
