// One test a job of ../shared/JOBS.md, through CrewAwards as the mod loader loads it and the game calls it.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using HarmonyLib;
using HolidayShared;
using ModMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CrewAwards.Tests;

/// <summary>
/// Each test builds a Ship that loads the mod and is disposed at the end of its using block. The
/// test then sets game state, runs frames, delivers or inspects network messages and types at the
/// terminal. It asserts on the mod's statics such as Host, Reel, Plaque and Plugin. Most tests use
/// Day and MeetQuota to play a day and close a quota, after which Alice is the employee pick with
/// $300 aboard.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Returns null when no text matches both names; when several match, FirstOrDefault takes the
    /// first in FindObjectsOfType's order.
    /// </summary>
    internal static string Shown(string parent, string name) => UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>()
        .FirstOrDefault(t => t.name == name && t.transform.parent.name == parent)?.text;

    /// <summary>
    /// Single throws unless exactly one AudioSource is named CrewAwards.Sound, so a missing or
    /// doubled speaker fails the test.
    /// </summary>
    internal static AudioSource MonitorSpeaker => UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.name == "CrewAwards.Sound");

    private static TerminalNode Node(int cost)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.itemCost = cost;
        return node;
    }

    [Fact]
    public void LoadBindsTheConfigAppliesEveryPatchStartsTheRunnerAndFillsTheMenuTab()
    {
        // start: false holds back the session start; everything checked here follows from loading
        // alone.
        using var ship = new Ship(start: false);
        Assert.Contains("[Info   :CrewAwards] CrewAwards 0.1.6 loaded.", Ship.LoadLog);
        var cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "zenlebex.lethalcompany.crewawards.cfg"));
        // Each of the eight options must appear in the written file as a key followed by its
        // value.
        foreach (var key in new[] { "ShowReel", "ReelDelay", "ReelOnHud", "ShowPlaque", "ShowFinalAwards", "SoundVolume", "LogTally", "ChristmasMode" })
            Assert.Contains(key + " = ", cfg);
        // Owners lists the Harmony ids that patched the terminal's sentence parser, so the mod's
        // id must be among them.
        Assert.Contains("zenlebex.lethalcompany.crewawards", Harmony.GetPatchInfo(AccessTools.Method(typeof(Terminal), "ParsePlayerSentence")).Owners);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<Runner>());
        // Take(3) checks only the first three buttons and their order, not the options after them.
        Assert.Equal(new[] { "Play test reel", "Replay last quota's awards", "Stop the reel" }, MenuApi.List("Crew Awards").Take(3));
    }

    [Fact]
    public void SessionStartLoadsTheHostsSaveAndQueuesItsPlaqueWhileAClientStartsEmpty()
    {
        var last = new AwardsResult { Closed = "met", Days = 1, Crew = 2 };
        last.Picks.Add(new AwardPick { Id = "employee", Names = { "Alice" }, Value = 300 });
        using (var ship = new Ship(start: false))
        {
            // The save is written before Start so that the session start finds a tally, a result
            // and a history line in LCSaveFile1.
            ES3.Save(Host.SaveKeyLive, new QuotaTally { QuotaIndex = 1, Days = 2 }.Serialize(), "LCSaveFile1");
            ES3.Save(Host.SaveKeyResult, last.Serialize(), "LCSaveFile1");
            ES3.Save(Host.SaveKeyHistory, last.HistoryLine(), "LCSaveFile1");
            ship.Quota.timesFulfilledQuota = 1;
            ship.Start();
            ship.Frames(0.5f);
            Assert.Equal(2, Host.Live.Days);
            Assert.Equal(last.HistoryLine(), Host.History);
            Assert.Equal("Alice", Plaque.Name);
        }
        using var client = new Ship(host: false);
        Assert.Equal(0, Host.Live.Days);
        Assert.Equal("", Net.HistoryText);
        Assert.Null(Plaque.Current);
    }

    [Fact]
    public void OwnDayCountersShowInAwardsDebug()
    {
        using var ship = new Ship();
        ship.Round.inShipPhase = false;
        ship.Round.shipHasLanded = true;
        ship.Frames(1);
        // Alice spends the first second in the ship room, which is where ship-s=1 comes from.
        ship.Alice.isInHangarShipRoom = false;
        // Ten 1 m steps 0.1 s apart give walked-m=10.
        for (int i = 0; i < 10; i++) { ship.Alice.transform.position += new Vector3(1, 0, 0); ship.Frames(0.1f); }
        ship.Alice.transform.position += new Vector3(50, 0, 0);   // a teleport is no walk
        ship.Alice.isInsideFactory = true;
        ship.Alice.DamagePlayer(85);
        ship.Frames(5.5f);
        ship.Terminal.LoadNewNodeIfAffordable(Node(60));
        var day = ship.Type("awards debug");
        Assert.Contains("Your day so far: damage=85 dmg-alive=0 shaves=1 walked-m=10 ship-s=1", day);
        Assert.Contains("spent=60", day);
        // The trailing space rejects only an exact zero, so dark-s may be missing or any other
        // value after 5.5 s in the factory.
        Assert.DoesNotContain("dark-s=0 ", day);
    }

    [Fact]
    public void HostCountsDeathsKillsScrapLastAboardLeftScrapBodiesTurnsAndDays()
    {
        using var ship = new Ship();
        var carol = ship.Make<GameNetcodeStuff.PlayerControllerB>("Carol");
        carol.playerUsername = "Carol";
        carol.isPlayerControlled = true;
        // Health 10 makes the 10 damage below kill Carol, her one death.
        carol.health = 10;
        ship.Round.allPlayerScripts = new[] { ship.Alice, ship.Bob, carol };
        // Stats pair with allPlayerScripts by index, so Alice's turnAmount of 4 becomes her Turns.
        ship.Round.gameStats.allPlayerStats = new[] { new PlayerStats { turnAmount = 4 }, new PlayerStats(), new PlayerStats() };
        var enemy = ship.Make<EnemyAI>("Enemy");
        enemy.enemyHP = 2;
        ship.Rounds.SpawnedEnemies.Add(enemy);
        var lost = ship.Scrap(40);
        var body = ship.Make<RagdollGrabbableObject>("Body");
        body.ragdoll = ship.Make<DeadBodyInfo>("Ragdoll");
        body.ragdoll.playerScript = carol;

        ship.Round.inShipPhase = false;
        ship.Round.shipHasLanded = true;
        ship.Frames(0.5f);
        ship.Alice.isInHangarShipRoom = ship.Bob.isInHangarShipRoom = false;
        carol.DamagePlayer(10);
        ship.Alice.ItemSlots[0] = lost;
        ship.Alice.ItemSlots[1] = body;
        // Two damage takes the enemy's 2 HP, and player id 1 is Bob's place in allPlayerScripts,
        // so the kill is his.
        enemy.HitEnemyServerRpc(2, 1);
        ship.Frames(0.5f);
        // Alice lets go of the 40 scrap while still outside, so it is counted against her as scrap
        // left.
        ship.Alice.ItemSlots[0] = null;
        ship.Alice.isInHangarShipRoom = true;
        // The body Alice carried is in the ship room, giving her Bodies 1.
        body.isInShipRoom = true;
        ship.Alice.SetItemInElevator(true, true, ship.Scrap(300));
        ship.Frames(0.5f);
        // Bob boards half a second after Alice, making him last aboard.
        ship.Bob.isInHangarShipRoom = true;
        ship.Frames(0.5f);
        ship.Round.ShipHasLeft();
        ship.Round.EndOfGame();

        var alice = Host.Live.Entries["nAlice"];
        var bob = Host.Live.Entries["nBob"];
        Assert.Equal(1, Host.Live.Entries["nCarol"][Stat.Deaths]);
        Assert.Equal(1, bob[Stat.Kills]);
        Assert.Equal(300, alice[Stat.ScrapAboard]);
        Assert.Equal(1, bob[Stat.LastAboard]);
        Assert.Equal(40, alice[Stat.ScrapLeft]);
        Assert.Equal(1, alice[Stat.Bodies]);
        Assert.Equal(4, alice[Stat.Turns]);
        Assert.Equal(new double[] { 1, 1, 1 }, new[] { alice, bob, Host.Live.Entries["nCarol"] }.Select(e => e[Stat.DaysPresent]));
    }

    [Fact]
    public void DayEndWaitsForTheModdedClientsTallyMergesItSavesAndSendsItBack()
    {
        using var ship = new Ship();
        // Client 1 says hello, so the host now waits for its day report before it saves.
        ship.Deliver("CrewAwards.Hello", 1, _ => { });
        ship.Round.EndOfGame();
        ship.Frames(1);
        // A second after the day ends there is still no report, so nothing is saved.
        Assert.False(ES3.KeyExists(Host.SaveKeyLive, "LCSaveFile1"));
        // The report is the bytes 1 and 7 and then seven values; the fourth, 412, must land in
        // Bob's Distance.
        ship.Deliver("CrewAwards.Day", 1, w => { w.WriteValueSafe((byte)1); w.WriteValueSafe((byte)7); foreach (var v in new double[] { 0, 0, 0, 412, 0, 0, 0 }) w.WriteValueSafe(v); });
        ship.Frames(0.2f);
        Assert.Equal(412, Host.Live.Entries["nBob"][Stat.Distance]);
        Assert.Equal(Host.Live.Serialize(), ES3.Load<string>(Host.SaveKeyLive, "LCSaveFile1"));
        Assert.Contains(ship.Sent, m => m.Name == "CrewAwards.Tally" && m.Target == 1);
    }

    [Fact]
    public void QuotaMetPicksTheAwardsAddsTheHistorySavesSendsThemAndQueuesTheReel()
    {
        using var ship = new Ship();
        ship.Day();
        ship.Quota.quotaFulfilled = 400;
        ship.Quota.SetNewProfitQuota();
        var result = AwardsResult.Parse(Host.LastResult);
        Assert.Equal(new[] { "employee", "paranoid", "lastout", "tourist" }, result.Picks.Select(p => p.Id));
        Assert.Equal("QUOTA 1 MET, 1 day, 2 crew. Employee of the Quota: Alice ($300 of scrap brought aboard)", Host.History);
        Assert.Equal(Host.History, ES3.Load<string>(Host.SaveKeyHistory, "LCSaveFile1"));
        Assert.Contains(ship.Sent, m => m.Name == "CrewAwards.Awards" && m.Target == 1);
        // Four picks give four cards, and the summary makes the fifth slide.
        Assert.Equal(5, Reel.SlideCount);
    }

    [Fact]
    public void TheReelPlaysFiveSecondCardsAndASummaryOnTheMonitorWithAJingleAndACuePerCard()
    {
        using var ship = new Ship();
        ship.Day();
        // While the game shows its new quota the reel holds back; that display ends after 2 s.
        ship.Hud.displayingNewQuota = true;
        ship.Quota.SetNewProfitQuota();
        ship.Frames(2);
        ship.Hud.displayingNewQuota = false;
        ship.Frames(6.3f);
        Assert.Equal(Reel.Where.Monitor, Reel.Place);
        // The reel's render texture is what the monitor's second material shows while it plays.
        Assert.Equal(Reel.Rt, ship.Map.mesh.sharedMaterials[1].mainTexture);
        Assert.Equal("Alice", Shown("Card", "Name"));
        // 310 samples 0.1 s apart cover 31 s; slide -1 means the reel has ended.
        var slides = Enumerable.Range(0, 310).Select(_ => { ship.Frames(0.1f); return Reel.Slide; }).ToList();
        Assert.Equal(new[] { 0, 1, 2, 3, 4, -1 }, slides.Distinct());
        // A 5 s card is about 50 samples and the 10 s summary about 100; the ranges allow one
        // frame either way.
        Assert.InRange(slides.Count(s => s == 1), 49, 51);
        Assert.InRange(slides.Count(s => s == 4), 99, 101);
        Assert.Same(ship.ScreenOn, ship.Map.mesh.sharedMaterials[1]);
        // Over the whole reel the speaker played one jingle and then four dings, in that order.
        Assert.Equal(new[] { "CrewAwards.Jingle", "CrewAwards.Ding", "CrewAwards.Ding", "CrewAwards.Ding", "CrewAwards.Ding" },
            MonitorSpeaker.Played.Select(p => p.clip.name));
    }

    [Fact]
    public void TheReelPlaysOnTheHudWhenReelOnHudIsSetOrTheMonitorStaysBusy()
    {
        using var ship = new Ship();
        Plugin.ReelDelay.Value = 0;
        Plugin.ReelOnHud.Value = true;
        ship.Day();
        ship.MeetQuota(6.5f);
        Assert.Equal(Reel.Where.Hud, Reel.Place);
        Assert.True(Hud.Showing && !Hud.Centred);
        Reel.Stop();
        Plugin.ReelOnHud.Value = false;
        // With another material in the monitor's second slot, the monitor counts as busy.
        ship.Map.mesh.sharedMaterials = new[] { ship.Map.mesh.sharedMaterials[0], new Material(Shader.Find("Another mod's screen")) };
        Reel.PlayNow(AwardsResult.Parse(Host.LastResult));
        // The reel waits at least 9.5 s for a busy monitor, and by 10.5 s it has moved to the HUD.
        ship.Frames(9.5f);
        Assert.Equal(Reel.Where.None, Reel.Place);
        ship.Frames(1);
        Assert.Equal(Reel.Where.Hud, Reel.Place);
    }

    [Fact]
    public void ThePlaqueGoesOnTheWallBesideTheMonitorFollowsItAndComesDownWithoutAWinner()
    {
        using var ship = new Ship();
        ship.Day();
        ship.MeetQuota();
        Assert.Equal("Alice", Plaque.Name);
        Assert.Equal("wall left of the monitor", Plaque.Where);
        // Positions are compared as printed strings, so float error below the printed precision
        // does not fail the test.
        Assert.Equal(new Vector3(-1.2f, 1.8f, 2.981f).ToString(), Plaque.Current.transform.position.ToString());
        // Moving the monitor 2 along x moves the plaque from x -1.2 to 0.8 once 2 s of frames have
        // run.
        ship.Map.mesh.transform.position += new Vector3(2, 0, 0);
        ship.Frames(2);
        Assert.Equal(new Vector3(0.8f, 1.8f, 2.981f).ToString(), Plaque.Current.transform.position.ToString());
        Plaque.Show(new AwardsResult { Closed = "met" });
        ship.Frames(0.2f);
        Assert.Null(Plaque.Current);
    }

    [Fact]
    public void FiredShowsTheRunsFinalAwardsCentredOnTheHudAfterTheGameOverScreenAndTheRunStartsOver()
    {
        using var ship = new Ship();
        ship.Day();
        ship.MeetQuota();
        ship.Day();
        ship.Round.FirePlayersAfterDeadlineClientRpc();
        var final = AwardsResult.Parse(Host.LastResult);
        Assert.True(final.Final);
        // 600 covers both days of the run, where one day gave Alice 300 in the tests above.
        Assert.Equal((1, 2, 600.0), (final.QuotasMet, final.Days, final.Picks[0].Value));
        // The run tally is emptied once the final awards are made, so the next run starts from
        // nothing.
        Assert.Empty(Host.Run.Entries);
        ship.Hud.ShowPlayersFiredScreen(true);
        // The final awards wait out the game-over screen: hidden at 3.3 s, shown by 3.7 s.
        ship.Frames(3.3f);
        Assert.False(Hud.Showing);
        ship.Frames(0.4f);
        Assert.True(Hud.Showing && Hud.Centred);
        Assert.StartsWith("FINAL AWARDS", Shown("Content", "HeaderL"));
        ship.Hud.ShowPlayersFiredScreen(false);
        ship.Day();
        ship.MeetQuota(0);
        Assert.Single(Host.History.Split('\n'));
    }

    [Fact]
    public void SaveGameWritesTheTallyLastQuotaAwardsHistoryAndRunIntoTheCurrentSave()
    {
        using var ship = new Ship();
        ship.Day();
        ship.MeetQuota(0);
        // Deleting the save folder first shows that SaveGame itself writes all five keys.
        Directory.Delete(ES3.SaveFolder, true);
        ship.Game.SaveGame();
        Assert.Equal(new[] { Host.Live.Serialize(), Host.Last.Serialize(), Host.LastResult, Host.History, Host.Run.Serialize() },
            new[] { Host.SaveKeyLive, Host.SaveKeyLast, Host.SaveKeyResult, Host.SaveKeyHistory, Host.SaveKeyRun }.Select(k => ES3.Load<string>(k, "LCSaveFile1")));
    }

    [Fact]
    public void AwardsAtTheTerminalShowsNoAwardsYetThenTheLastAwardsPage()
    {
        using var ship = new Ship();
        Assert.StartsWith("CREW AWARDS\n\nNo awards yet.", ship.Type("awards"));
        ship.Day();
        ship.MeetQuota(0);
        Assert.StartsWith("CREW AWARDS: QUOTA 1 MET\n$400 / $200, 1 day, 2 crew\n\n* EMPLOYEE OF THE QUOTA: Alice\n  $300 of scrap brought aboard\n", ship.Type("awards"));
    }

    [Fact]
    public void AwardsAllListsEveryQuotaOfTheRun()
    {
        using var ship = new Ship();
        Assert.Contains("No quota has closed yet this run.", ship.Type("awards all"));
        ship.Day();
        ship.MeetQuota(0);
        ship.Day();
        ship.MeetQuota(0);
        // Every history line is followed by a blank line, the last one too.
        Assert.Equal("CREW AWARDS: THIS RUN\n\nQUOTA 1 MET, 1 day, 2 crew. Employee of the Quota: Alice ($300 of scrap brought aboard)\n\n"
            + "QUOTA 2 MET, 1 day, 2 crew. Employee of the Quota: Alice ($300 of scrap brought aboard)\n\n", ship.Type("awards all"));
    }

    [Fact]
    public void AwardsDebugShowsTheHostsTallyOrTheClientsCopy()
    {
        using (var ship = new Ship())
        {
            ship.Day();
            ship.MeetQuota(0);
            // With quota 1 closed, the tally has moved on to quota #2 with no days or crew yet.
            Assert.StartsWith("AWARDS DEBUG\n(host)\nQUOTA TALLY: quota #2, 0 days\n  (no one counted yet)\nLAST QUOTA: quota #1, 1 day (met)\n  Alice\n", ship.Type("awards debug"));
        }
        using var client = new Ship(host: false);
        Assert.Contains("(no tally from the host yet", client.Type("awards debug"));
        // A Tally message is the serialized tally and then a second string, here empty.
        client.Deliver("CrewAwards.Tally", 0, w => { w.WriteValueSafe(new QuotaTally { QuotaIndex = 4, Days = 2 }.Serialize()); w.WriteValueSafe(""); });
        // QuotaIndex 4 is shown as quota #5, so the display counts from one.
        Assert.Contains("(client: the host's copy as of the last day)\nQUOTA TALLY: quota #5, 2 days", client.Type("awards debug"));
    }

    [Fact]
    public void AModdedClientSaysHelloSendsItsDayAndShowsTheHostsAwards()
    {
        using var client = new Ship(host: false);
        Assert.Contains(client.Sent, m => m.Name == "CrewAwards.Hello" && m.Target == 0);
        var result = new AwardsResult { Closed = "met", Days = 1, Crew = 2 };
        result.Picks.Add(new AwardPick { Id = "employee", Names = { "Alice" }, Value = 300 });
        // An Awards message is the result, its history line and a flag; with the flag false the
        // plaque and history update.
        client.Deliver("CrewAwards.Awards", 0, w => { w.WriteValueSafe(result.Serialize()); w.WriteValueSafe(result.HistoryLine()); w.WriteValueSafe(false); });
        client.Frames(0.5f);
        Assert.Equal("Alice", Plaque.Name);
        Assert.Equal(result.HistoryLine(), Net.HistoryText);
        // Sent again with the flag true and an empty line, it has the reel playing within 13 s.
        client.Deliver("CrewAwards.Awards", 0, w => { w.WriteValueSafe(result.Serialize()); w.WriteValueSafe(""); w.WriteValueSafe(true); });
        client.Frames(13);
        Assert.True(Reel.Playing);
        client.Bob.DamagePlayer(30);
        client.Round.EndOfGame();
        // The client's day report opens with the same two bytes, 1 and 7, that the host test above
        // delivers.
        Assert.Contains(client.Sent, m => m.Name == "CrewAwards.Day" && m.Target == 0 && m.Bytes[0] == 1 && m.Bytes[1] == 7);
    }

    [Fact]
    public void TheMenuTabPlaysReplaysAndStopsReelsRefusingWithAReasonAndSetsTheOptions()
    {
        using var ship = new Ship();
        ship.Round.localPlayerController = null;
        Assert.Equal("not in a game", MenuApi.Press("Crew Awards", "Play test reel"));
        ship.Round.localPlayerController = ship.Alice;
        Assert.Equal("no quota met yet this run", MenuApi.Press("Crew Awards", "Replay last quota's awards"));
        Assert.Equal("no reel playing", MenuApi.Press("Crew Awards", "Stop the reel"));
        Assert.Equal("played a test awards reel", MenuApi.Press("Crew Awards", "Play test reel"));
        ship.Frames(0.2f);
        // Within 0.2 s the test reel plays, so a second press is refused.
        Assert.Equal("a reel is playing", MenuApi.Press("Crew Awards", "Play test reel"));
        Assert.Equal("stopped the reel", MenuApi.Press("Crew Awards", "Stop the reel"));
        Assert.False(Reel.Playing);
        foreach (var label in new[] { "Show reel at each quota", "Reel on my HUD", "Plaque on the ship wall", "Final awards when fired", "Log the quota tally" })
            MenuApi.Flip("Crew Awards", label);
        Assert.Equal((false, true, false, false, true), (Plugin.ShowReel.Value, Plugin.ReelOnHud.Value, Plugin.ShowPlaque.Value, Plugin.ShowFinal.Value, Plugin.LogTally.Value));
        // 90 s asked for is kept at 60, the delay's ceiling, while 0.25 volume is kept as given.
        MenuApi.Set("Crew Awards", "Reel delay (s)", 90);
        MenuApi.Set("Crew Awards", "Sound volume", 0.25f);
        Assert.Equal((60f, 0.25f), (Plugin.ReelDelay.Value, Plugin.SoundVolume.Value));
        // Pressing Christmas mode steps its setting; here it lands on Auto, whose state follows
        // whether the month is December.
        Assert.Equal("Christmas mode: Auto (" + (DateTime.Now.Month == 12 ? "on" : "off") + ")", MenuApi.Press("Crew Awards", "Christmas mode"));
    }

    [Fact]
    public void ChristmasModeRetitlesTheReelAndTerminalRingsBellsSnowsHangsTheGarlandAndSwitchesAtOnce()
    {
        using var ship = new Ship();
        int changes = 0;
        void Count(bool on) => changes++;
        Plugin.Christmas.Changed += Count;
        Assert.Equal("Christmas mode: Auto (" + (DateTime.Now.Month == 12 ? "on" : "off") + ")", MenuApi.Press("Crew Awards", "Christmas mode"));
        Assert.Equal("Christmas mode: On (on)", MenuApi.Press("Crew Awards", "Christmas mode"));
        Plugin.Christmas.Changed -= Count;
        // The count is 1 whatever the month, so over the two presses Changed fires once.
        Assert.Equal(1, changes);
        Plugin.ReelDelay.Value = 0;
        ship.Day();
        ship.MeetQuota(6.5f);
        Assert.Equal("NICE LIST", Shown("Card", "Title"));
        var tinsel = UnityEngine.Object.FindObjectsOfType<RawImage>().Single(i => i.name == "Tinsel");
        // Waits for the tinsel texture and the sleigh bells, up to 500 rounds of a 10 ms sleep and
        // 0.1 s of frames.
        for (int i = 0; i < 500 && (tinsel.texture == null || !MonitorSpeaker.Played.Any(p => p.clip.name == "CrewAwards.SleighBells")); i++)
        { Thread.Sleep(10); ship.Frames(0.1f); }
        Assert.Equal("CrewAwards.Tinsel", tinsel.texture.name);
        Assert.Contains(MonitorSpeaker.Played, p => p.clip.name == "CrewAwards.SleighBells");
        var snow = UnityEngine.Object.FindObjectsOfType<XmasSnow>();
        Assert.Equal(2, snow.Length);
        var before = snow[0].Populated.Positions.ToArray();
        ship.Frames(0.1f);
        Assert.NotEqual(before, snow[0].Populated.Positions);
        Assert.Contains("* NICE LIST: Alice", ship.Type("awards"));
        Assert.Contains("Nice List: Alice", ship.Type("awards all"));
        Reel.PlayNow(AwardsResult.Parse(Host.LastResult));
        ship.Frames(0.2f);
        // Turning the mode off mid-reel retitles the card and hides the tinsel with no frame in
        // between.
        Plugin.Christmas.Mode = ChristmasMode.Off;
        Assert.Equal("EMPLOYEE OF THE QUOTA", Shown("Card", "Title"));
        Assert.False(tinsel.gameObject.activeSelf);
    }

    [Fact]
    public void OptionsTakeEffect()
    {
        using var ship = new Ship();
        Plugin.ShowReel.Value = false;
        Plugin.SoundVolume.Value = 0;
        Plugin.LogTally.Value = true;
        ship.Day();
        Assert.Contains("tally after the day\nQUOTA TALLY: quota #1, 1 day", ship.Log);
        int played = Reel.TimesPlayed;
        ship.MeetQuota(30);
        // With ShowReel off the quota close plays no reel, yet the plaque still goes up.
        Assert.Equal(played, Reel.TimesPlayed);
        Assert.Equal("Alice", Plaque.Name);
        Plugin.ShowReel.Value = true;
        Reel.PlayNow(AwardsResult.Parse(Host.LastResult));
        ship.Frames(6);
        Assert.True(Reel.Playing);
        // Volume 0 keeps every AudioSource silent even while the reel plays.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.Played.Count > 0);
    }
}
