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
		MenuApi.Button(Tab, "Play test reel", () =>
		{
			Reel.PlayNow(Demo());
			return "played a test awards reel";
		}, refresh: false, leftOrEither: false, Blocked, "made-up awards with the crew's names, on the ship monitor (or your HUD); only you see it");
		MenuApi.Button(Tab, "Replay last quota's awards", () =>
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
		MenuApi.Button(Tab, "Stop the reel", () =>
		{
			Reel.Stop();
			return "stopped the reel";
		}, refresh: false, leftOrEither: false, () => Reel.Playing ? null : "no reel playing", null);
		Switch("Show reel at each quota", Plugin.ShowReel);
		Switch("Reel on my HUD", Plugin.ReelOnHud);
		Switch("Plaque on the ship wall", Plugin.ShowPlaque);
		Switch("Final awards when fired", Plugin.ShowFinal);
		MenuApi.Toggle(Tab, "Log the quota tally", () => Plugin.LogTally.Value, delegate(bool on)
		{
			Plugin.LogTally.Value = on;
			return "tally log " + (on ? "on" : "off");
		}, refresh: false, leftOrEither: false, null, "Testing > LogTally: writes the tally to the BepInEx log each day (the AWARDS DEBUG text); saved in the config");
		HolidayShared.HolidayMenu.Register(Tab, Plugin.Christmas);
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
			MenuApi.Setting(Tab, Plugin.ReelDelay, "Reel delay (s)", refresh: false, "after the quota is met; yours alone");
			MenuApi.Setting(Tab, Plugin.SoundVolume, "Sound volume", refresh: false, "yours alone");
		});
	}

	private static string Blocked()
	{
		StartOfRound s = StartOfRound.Instance;
		if (s == null || s.localPlayerController == null)
		{
			return "not in a game";
		}
		return Reel.Playing ? "a reel is playing" : null;
	}

	private static AwardsResult Last()
	{
		// An empty stored text is treated as no result without parsing it.
		AwardsResult result = (string.IsNullOrEmpty(Net.ResultText) ? null : AwardsResult.Parse(Net.ResultText));
		return (result != null && result.Picks.Count > 0) ? result : null;
	}

	/// <summary>
	/// The label is captured in the setter so its status message names the switch.
	/// </summary>
	private static void Switch(string label, ConfigEntry<bool> e)
	{
		MenuApi.Toggle(Tab, label, () => e.Value, delegate(bool on)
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
		List<string> names = StartOfRound.Instance.allPlayerScripts.Where((PlayerControllerB p) => p != null && (p.isPlayerControlled || p.isPlayerDead)).Select((PlayerControllerB p) => p.playerUsername).ToList();
		string[] fill = new string[4] { "Alex", "Jo", "Sam", "Riley" };
		int next = 0;
		while (names.Count < 4)
		{
			names.Add(fill[next]);
			next++;
		}
		AwardsResult result = new AwardsResult
		{
			QuotaIndex = 2,
			Closed = "met",
			Days = 3,
			Crew = 4,
			Quota = 1100,
			Collected = 1240
		};
		// Adds one single-winner pick with the given award id and value.
		void Add(string id, string who, double v)
		{
			result.Picks.Add(new AwardPick
			{
				Id = id,
				Names = { who },
				Value = v
			});
		}
		Add("employee", names[0], 1860.0);
		Add("hardhat", names[1], 410.0);
		Add("frequentflier", names[2], 3.0);
		Add("shipscat", names[3], 1860.0);
		Add("marathon", names[1], 6200.0);
		Add("butterfingers", names[2], 420.0);
		return result;
	}
}
