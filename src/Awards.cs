/*
 * Holds the plugin's constant identity strings and two enums: the fifteen stats tallied for
 * awards, in a fixed order, and the four kinds an award can be. Nothing here runs; other code
 * reads these values.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using ModMenu;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace CrewAwards
{
    /// <summary>
    /// These are consts, so any code that reads them gets the values built in when it is compiled.
    /// </summary>
    public static class PluginInfo
    {
        public const string Guid = "zenlebex.lethalcompany.crewawards";
        public const string Name = "CrewAwards";
        public const string Version = "0.1.6";
    }

    // Fifteen tallies, in a fixed order.
    internal enum Stat
    {
        Damage, DamageSurvived, CloseShaves, Distance, ShipTime, DarkTime,
        Spent, ScrapAboard, Deaths, Kills, Bodies, LastAboard, ScrapLeft,
        Turns, DaysPresent
    }

    internal enum Kind { Main, Praise, Neutral, Joke }
}
