/*
 * Adds the mod's controls to the ModMenu "Crew Awards" tab. Three buttons play a made-up reel,
 * replay the last stored quota result, or stop the current reel. Switch binds the display config
 * flags as toggles, and a tuning block exposes reel delay and volume. Each button has a guard that
 * returns a reason string to refuse the action, or null to allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using GameNetcodeStuff;
using ModMenu;

namespace CrewAwards;

internal static class MenuHooks
{
	internal const string ModMenuGuid = "zenlebex.lethalcompany.modmenu";

	private const string Tab = "Crew Awards";

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void Register()
	{
		// Blocked runs first, so Demo is only reached once StartOfRound and the local player
		// exist.
		MenuApi.Button("Crew Awards", "Play test reel", () =>
		{
			Reel.PlayNow(Demo());
			return "played a test awards reel";
		}, refresh: false, leftOrEither: false, Blocked, "made-up awards with the crew's names, on the ship monitor (or your HUD); only you see it");
		MenuApi.Button("Crew Awards", "Replay last quota's awards", () =>
		{
			Reel.PlayNow(AwardsResult.Parse(Net.ResultText));
			return "replayed the last quota's awards";
		}, refresh: false, leftOrEither: false, delegate
		{
			string text = Blocked();
			// Only checks for a stored result after the common checks pass. A result that parses
			// with no picks counts as none.
			return text ?? ((Last() == null) ? "no quota met yet this run" : null);
		}, "only you see it");
		MenuApi.Button("Crew Awards", "Stop the reel", () =>
		{
			Reel.Stop();
			return "stopped the reel";
		}, refresh: false, leftOrEither: false, () => Reel.Playing ? null : "no reel playing", null);
		Switch("Show reel at each quota", Plugin.ShowReel);
		Switch("Reel on my HUD", Plugin.ReelOnHud);
		Switch("Plaque on the ship wall", Plugin.ShowPlaque);
		Switch("Final awards when fired", Plugin.ShowFinal);
		MenuApi.Toggle("Crew Awards", "Log the quota tally", () => Plugin.LogTally.Value, delegate(bool on)
		{
			Plugin.LogTally.Value = on;
			return "tally log " + (on ? "on" : "off");
		}, refresh: false, leftOrEither: false, null, "Testing > LogTally: writes the tally to the BepInEx log each day (the AWARDS DEBUG text); saved in the config");
		HolidayShared.HolidayMenu.Register("Crew Awards", Plugin.Christmas);
		// The tuning settings are registered last, and any exception from them is swallowed, so
		// the buttons and toggles above stay registered.
		try
		{
			AllSettings();
		}
		catch (Exception)
		{
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void AllSettings()
	{
		MenuApi.Tuning(delegate
		{
			MenuApi.Setting("Crew Awards", Plugin.ReelDelay, "Reel delay (s)", refresh: false, "after the quota is met; yours alone");
			MenuApi.Setting("Crew Awards", Plugin.SoundVolume, "Sound volume", refresh: false, "yours alone");
		});
	}

	private static string Blocked()
	{
		StartOfRound instance = StartOfRound.Instance;
		if (instance == null || instance.localPlayerController == null)
		{
			return "not in a game";
		}
		return Reel.Playing ? "a reel is playing" : null;
	}

	private static AwardsResult Last()
	{
		// An empty stored text is treated as no result without parsing it.
		AwardsResult awardsResult = (string.IsNullOrEmpty(Net.ResultText) ? null : AwardsResult.Parse(Net.ResultText));
		return (awardsResult != null && awardsResult.Picks.Count > 0) ? awardsResult : null;
	}

	/// <summary>
	/// The label is captured in the setter so its status message names the switch.
	/// </summary>
	private static void Switch(string label, ConfigEntry<bool> e)
	{
		MenuApi.Toggle("Crew Awards", label, () => e.Value, delegate(bool on)
		{
			e.Value = on;
			return label + ": " + (on ? "on" : "off");
		});
	}

	private static AwardsResult Demo()
	{
		// Names of everyone controlled or dead, padded with fixed names up to four. With no
		// players, all four fixed names are used. With four or more players, none are added, and
		// only the first four are picked below.
		List<string> list = StartOfRound.Instance.allPlayerScripts.Where((PlayerControllerB p) => p != null && (p.isPlayerControlled || p.isPlayerDead)).Select((PlayerControllerB p) => p.playerUsername).ToList();
		string[] array = new string[4] { "Alex", "Jo", "Sam", "Riley" };
		int num = 0;
		while (list.Count < 4)
		{
			list.Add(array[num]);
			num++;
		}
		AwardsResult awardsResult = new AwardsResult
		{
			QuotaIndex = 2,
			Closed = "met",
			Days = 3,
			Crew = 4,
			Quota = 1100,
			Collected = 1240
		};
		// Adds one single-winner pick with the given award id and value.
		void P(string id, string who, double v)
		{
			awardsResult.Picks.Add(new AwardPick
			{
				Id = id,
				Names = { who },
				Value = v
			});
		}
		P("employee", list[0], 1860.0);
		P("hardhat", list[1], 410.0);
		P("frequentflier", list[2], 3.0);
		P("shipscat", list[3], 1860.0);
		P("marathon", list[1], 6200.0);
		P("butterfingers", list[2], 420.0);
		return awardsResult;
	}
}
