// The rules, branches and error paths that the jobs rest on.
using System;
using System.Linq;
using HolidayShared;
using UnityEngine;
using Xunit;

namespace CrewAwards.Tests;

/// <summary>
/// Checks the award rules and the game hooks around them. Some tests feed tallies built by the
/// Tally helper into Awards.Pick and assert which ids and names come out. Others serialize results
/// and tallies and parse them back. The rest drive a Ship through terminal commands, network
/// deliveries, save calls and frames of game time. Every Ship test opens its ship with using, so it
/// is disposed when the test ends. Time advances only through Ship.Frames, so the timing thresholds
/// asserted here are measured in its 0.1 s steps.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Builds a closed, met tally over the given number of days, and each row adds one stat value
    /// to the entry keyed "n" plus the name. Several rows may therefore fill the same player.
    /// </summary>
    private static QuotaTally Tally(int days, params (string name, int days, Stat stat, double value)[] rows)
    {
        var t = new QuotaTally { Days = days, Closed = "met" };
        foreach (var (name, present, stat, value) in rows)
        {
            var e = t.Get("n" + name, name);
            // Days are written only when above zero, so later rows for the same player can pass 0
            // without overwriting the days already set.
            if (present > 0) e[Stat.DaysPresent] = present;
            // Adds rather than sets, so two rows with the same player and stat sum, for example
            // Kills 2 twice gives 4.
            e[stat] += value;
        }
        return t;
    }

    [Fact]
    public void PickOnASoloPageTakesTheThreeBiggestAgainstTheirMinimumsAndNoLowScoreAward()
    {
        // Only A is in the tally, so the page is solo. The single death yields no id of its own in
        // the expected list.
        var r = Awards.Pick(Tally(1, ("A", 1, Stat.ScrapAboard, 40), ("A", 0, Stat.Kills, 3), ("A", 0, Stat.Distance, 600), ("A", 0, Stat.Deaths, 1)), 100, 40);
        Assert.True(r.Solo);
        Assert.Equal(new[] { "employee", "exterminator", "marathon" }, r.Picks.Select(p => p.Id));
    }

    [Fact]
    public void PickOnACrewPageSharesTiesSkipsEqualsPutsTheEmployeeFirstAndCapsCardsJokesAndPlayers()
    {
        // A and B tie on 300 scrap and share the employee award as "A & B". All three have 2
        // kills, and the expected list has no exterminator.
        var r = Awards.Pick(Tally(1, ("A", 1, Stat.ScrapAboard, 300), ("B", 1, Stat.ScrapAboard, 300), ("C", 1, Stat.ScrapAboard, 100),
            ("A", 0, Stat.Kills, 2), ("B", 0, Stat.Kills, 2), ("C", 0, Stat.Kills, 2), ("C", 0, Stat.Deaths, 5)), 100, 700);
        Assert.Equal(("employee", "A & B"), (r.Picks[0].Id, r.Picks[0].NameText));
        Assert.Equal(new[] { "employee", "frequentflier", "tourist" }, r.Picks.Select(p => p.Id));

        // Three jokes stand out most, then the rest by small margins: the joke cap, the per-player cap and the
        // card cap each leave one out.
        var crowded = Awards.Pick(Tally(1,
            ("P1", 1, Stat.ScrapAboard, 400), ("P2", 1, Stat.ShipTime, 500), ("P3", 1, Stat.ScrapLeft, 100), ("P4", 1, Stat.Deaths, 8),
            ("P3", 0, Stat.Kills, 3), ("P4", 0, Stat.Kills, 2), ("P1", 0, Stat.Turns, 60), ("P3", 0, Stat.Turns, 55),
            ("P1", 0, Stat.Distance, 900), ("P2", 0, Stat.Distance, 850), ("P3", 0, Stat.Spent, 200), ("P4", 0, Stat.Spent, 190),
            ("P2", 0, Stat.DarkTime, 300), ("P4", 0, Stat.DarkTime, 290)), 100, 400);
        // The expected list fixes both which six awards survive the caps and their order, with
        // employee first whatever order the rows were added in.
        Assert.Equal(new[] { "employee", "shipscat", "frequentflier", "exterminator", "paranoid", "bigspender" }, crowded.Picks.Select(p => p.Id));
    }

    [Fact]
    public void TheTouristIsPickedAmongFullDaysOnly()
    {
        // A and B were present both days and C only one, so the tourist goes to B rather than C
        // even though C brought in 0.
        var r = Awards.Pick(Tally(2, ("A", 2, Stat.ScrapAboard, 300), ("B", 2, Stat.ScrapAboard, 100), ("C", 1, Stat.ScrapAboard, 0)), 100, 400);
        Assert.Equal("B", r.Picks.Single(p => p.Id == "tourist").NameText);
        // With C gone, A is the only full-day player, and no tourist is picked at all.
        var alone = Awards.Pick(Tally(2, ("A", 2, Stat.ScrapAboard, 300), ("C", 1, Stat.ScrapAboard, 0)), 100, 300);
        Assert.DoesNotContain(alone.Picks, p => p.Id == "tourist");
    }

    [Fact]
    public void ResultsAndTalliesRoundTripRefuseAnotherVersionAndReadAnOlderRowAsAPrefix()
    {
        // Every header field is set, and the pick's names hold a '|' and a tab, which the
        // assertion below expects to come back as '/' and a space.
        var r = new AwardsResult { QuotaIndex = 4, Closed = "fired", Days = 9, Crew = 3, Quota = 900, Collected = 120, Final = true, QuotasMet = 4 };
        r.Picks.Add(new AwardPick { Id = "hardhat", Names = { "A|x", "B\tb" }, Value = 41.5 });
        var text = r.Serialize();
        // Parse followed by Serialize gives back the same text, so names cleaned by the first
        // Serialize pass through a second time unchanged.
        Assert.Equal(text, AwardsResult.Parse(text).Serialize());
        Assert.Equal(new[] { "A/x", "B b" }, AwardsResult.Parse(text).Picks[0].Names);
        // Changing only the leading three characters to CR2 makes Parse return null instead of a
        // partly read result.
        Assert.Null(AwardsResult.Parse("CR2" + text.Substring(3)));

        var t = Tally(2, ("A", 2, Stat.Spent, 75.25));
        Assert.Equal(t.Serialize(), QuotaTally.Parse(t.Serialize()).Serialize());
        // A CA2 header is refused in the same way for tallies.
        Assert.Null(QuotaTally.Parse("CA2|0|0|\n"));
        // The header fields map to QuotaIndex 3, Days 2 and Closed "met". The row carries only
        // three values, so they fill the first three slots and the fourth reads 0.
        var old = QuotaTally.Parse("CA1|3|2|met\nnA\tA\t1,2,3\n");
        Assert.Equal((3, 2, "met"), (old.QuotaIndex, old.Days, old.Closed));
        Assert.Equal(new double[] { 1, 2, 3, 0 }, old.Entries["nA"].V.Take(4));
    }

    [Fact]
    public void TheTerminalCommandIgnoresPunctuationAndCaseAndReadsOnlyWhatWasJustTyped()
    {
        using var ship = new Ship();
        // Mixed case and a trailing '!' still match, and a fresh ship reports that there are no
        // awards.
        Assert.StartsWith("CREW AWARDS\n\nNo awards yet.", ship.Type("AwArDs!"));
        Assert.StartsWith("AWARDS DEBUG\n", ship.Type("awards, debug."));
        // Null means the command is not handled, and "award" without the s does not match.
        Assert.Null(ship.Type("moons"));
        Assert.Null(ship.Type("award"));
    }

    [Fact]
    public void HostHoldsACloseUntilTheClientsTalliesAreInOrTenSecondsPass()
    {
        using var ship = new Ship();
        // Client 1 announces itself, so the close that follows is held for its tally, and History
        // stays empty meanwhile.
        ship.Deliver("CrewAwards.Hello", 1, _ => { });
        ship.Round.EndOfGame();
        ship.Quota.SetNewProfitQuota();
        Assert.Equal("", Host.History);
        // Client 1's day tally arrives as in Ship.Day with a count byte of 0, and within one 0.1 s
        // frame the held close is written as one history line.
        ship.Deliver("CrewAwards.Day", 1, w => { w.WriteValueSafe((byte)1); w.WriteValueSafe((byte)0); });
        ship.Frames(0.1f);
        Assert.Single(Host.History.Split('\n'));
        ship.Round.EndOfGame();
        ship.Quota.SetNewProfitQuota();
        // No tally is sent this time: after 9.7 s there is still one line, and 0.5 s later, past
        // ten seconds, the second line appears.
        ship.Frames(9.7f);
        Assert.Single(Host.History.Split('\n'));
        ship.Frames(0.5f);
        Assert.Equal(2, Host.History.Split('\n').Length);
    }

    [Fact]
    public void HostIgnoresASecondFiringWithinTwoMinutes()
    {
        using var ship = new Ship();
        // The firing and its reset give one "quota closed (fired)". A reset 119 s later is
        // ignored, and one 1.2 s after that, past two minutes, is counted again.
        ship.Round.FirePlayersAfterDeadlineClientRpc();
        ship.Game.ResetSavedGameValues();
        ship.Frames(119);
        ship.Game.ResetSavedGameValues();
        Assert.Single(ship.Log.Split("quota closed (fired)").Skip(1));
        ship.Frames(1.2f);
        ship.Game.ResetSavedGameValues();
        Assert.Equal(2, ship.Log.Split("quota closed (fired)").Length - 1);
    }

    [Fact]
    public void HostDropsASavedTallyOfAnotherQuotaAndNeitherReadsNorWritesTheChallengeFile()
    {
        using (var ship = new Ship(start: false))
        {
            // A saved tally for quota 3 while the game is at quota 1 is discarded on Start,
            // leaving a live tally for quota 1 with 0 days.
            ES3.Save(Host.SaveKeyLive, new QuotaTally { QuotaIndex = 3, Days = 2 }.Serialize(), "LCSaveFile1");
            ship.Quota.timesFulfilledQuota = 1;
            ship.Start();
            Assert.Equal((1, 0), (Host.Live.QuotaIndex, Host.Live.Days));
        }
        // On LCChallengeFile a saved 5-day tally is not read. After the key is deleted, a day and
        // a SaveGame leave it still absent, so nothing was written.
        using var challenge = new Ship(save: "LCChallengeFile", start: false);
        ES3.Save(Host.SaveKeyLive, new QuotaTally { Days = 5 }.Serialize(), "LCChallengeFile");
        challenge.Start();
        Assert.Equal(0, Host.Live.Days);
        ES3.DeleteKey(Host.SaveKeyLive, "LCChallengeFile");
        challenge.Day();
        challenge.Game.SaveGame();
        Assert.False(ES3.KeyExists(Host.SaveKeyLive, "LCChallengeFile"));
    }

    [Fact]
    public void ACloseShaveIsArmedBelowTwentyCountedAfterFiveSecondsAndDisarmedByDeath()
    {
        using var ship = new Ship();
        // 50 damage leaves 50 health, which is not below twenty, so nothing is counted.
        ship.Alice.DamagePlayer(50);
        ship.Frames(6);
        Assert.Equal(0, Local.Day[Stat.CloseShaves]);
        // 35 more leaves 15 and arms it. 4.8 s later the count is still 0, and at 5.2 s it is 1.
        ship.Alice.DamagePlayer(35);
        ship.Frames(4.8f);
        Assert.Equal(0, Local.Day[Stat.CloseShaves]);
        ship.Frames(0.4f);
        Assert.Equal(1, Local.Day[Stat.CloseShaves]);
        // From 30 health, 25 damage arms it at 5. The 10 damage a second later takes health past
        // zero, and the count stays at 1.
        ship.Alice.health = 30;
        ship.Alice.DamagePlayer(25);
        ship.Frames(1);
        ship.Alice.DamagePlayer(10);
        ship.Frames(6);
        Assert.Equal(1, Local.Day[Stat.CloseShaves]);
    }

    [Fact]
    public void ThePlaqueFallsBackToTheTerminalsWallThenToAnyWallNearTheMonitor()
    {
        using var ship = new Ship();
        var r = new AwardsResult { Closed = "met" };
        r.Picks.Add(new AwardPick { Id = "employee", Names = { "Alice" }, Value = 1 });
        ship.Terminal.transform.position = new Vector3(4.5f, 0, 0);
        // With the back wall destroyed, a small cube is placed as the only other nearby surface
        // before the plaque searches.
        UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectsOfType<BoxCollider>().Single(c => c.name == "BackWall").gameObject);
        var post = GameObject.CreatePrimitive(PrimitiveType.Cube);
        post.transform.position = new Vector3(-1.6f, 1.9f, 3.05f);
        post.transform.localScale = new Vector3(0.2f, 0.2f, 0.1f);
        Plaque.Show(r);
        ship.Frames(0.3f);
        Assert.Equal("wall left of the terminal", Plaque.Where);
        // With the terminal gone as well, the plaque is shown again. The cube is destroyed only
        // after the frames, yet the expected text reports no clear wall and a 1.6 m offset from
        // the monitor.
        UnityEngine.Object.Destroy(ship.Terminal.gameObject);
        Plaque.Remove();
        Plaque.Show(r);
        ship.Frames(0.3f);
        UnityEngine.Object.Destroy(post);
        Assert.Equal("beside the monitor, +1.6 m (no clear wall found)", Plaque.Where);
    }

    [Fact]
    public void ChristmasRenamesOnlyTheTitleAfterAHistoryLinesHeaderAndAutoFollowsTheDate()
    {
        using var ship = new Ship(start: false);
        var lines = "QUOTA 2 MET, 3 days, 2 crew. Employee of the Quota: Bob (Employee of the Quota: Bob)\nQUOTA 3 MET, 1 day, 1 crew. solo, Butterfingers: $40";
        // The Ship constructor set the mode to Off, so History returns the lines unchanged.
        Assert.Equal(lines, Xmas.History(lines));
        Plugin.Christmas.Mode = ChristmasMode.On;
        // Only the title right after each line's header is renamed. The name in parentheses and
        // the "solo," prefix stay as they were.
        Assert.Equal("QUOTA 2 MET, 3 days, 2 crew. Nice List: Bob (Employee of the Quota: Bob)\nQUOTA 3 MET, 1 day, 1 crew. solo, Naughty List: $40", Xmas.History(lines));
        // On is true for any date, Auto follows the date passed in, and Off is false even for a
        // date that Auto counts as true.
        Assert.True(Plugin.Christmas.OnAt(new DateTime(2026, 7, 1)));
        Plugin.Christmas.Mode = ChristmasMode.Auto;
        Assert.True(Plugin.Christmas.OnAt(new DateTime(2026, 12, 1)));
        Assert.False(Plugin.Christmas.OnAt(new DateTime(2027, 1, 1)));
        Plugin.Christmas.Mode = ChristmasMode.Off;
        Assert.False(Plugin.Christmas.OnAt(new DateTime(2026, 12, 24)));
    }
}
