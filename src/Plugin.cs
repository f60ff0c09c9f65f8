/*
 * Loads the add-on. It binds every option to the config file as static entries, sets up the
 * Christmas holiday helper and applies all Harmony patches in this assembly. It registers the menu
 * hooks only when the mod menu plugin is loaded. Last, it creates one hidden, persistent object
 * that carries the Runner component.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using HolidayShared;
using UnityEngine;

namespace CrewAwards
{
    [BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
    [BepInDependency(MenuHooks.ModMenuGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Uses the same ID as the plugin GUID, and PatchAll below applies every patch class in the
        /// assembly under it.
        /// </summary>
        private readonly Harmony _harmony = new(PluginInfo.Guid);

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> LogTally;
        internal static ConfigEntry<bool> ShowReel;
        internal static ConfigEntry<bool> ReelOnHud;
        internal static ConfigEntry<bool> ShowPlaque;
        internal static ConfigEntry<bool> ShowFinal;
        internal static ConfigEntry<float> ReelDelay;
        internal static ConfigEntry<float> SoundVolume;
        internal static Holiday Christmas;

        private void Awake()
        {
            Log = Logger;
            LogTally = Config.Bind("Testing", "LogTally", false, "Write the quota tally to the BepInEx log each time a day is added to it (the same text as AWARDS DEBUG).");
            ShowReel = Config.Bind("Awards", "ShowReel", true, "Show the awards on the ship's main monitor when a quota is met (the AWARDS command works either way).");
            // The AcceptableValueRange keeps the value read from the config file between 0 and 60
            // seconds.
            ReelDelay = Config.Bind("Awards", "ReelDelay", 6f, new ConfigDescription("Seconds after vanilla's new-quota screen before the reel starts.", new AcceptableValueRange<float>(0f, 60f)));
            ReelOnHud = Config.Bind("Awards", "ReelOnHud", false, "Always play the reel on your HUD instead of the ship monitor (it also moves to the HUD by itself when the monitor is busy for 10 s).");
            ShowPlaque = Config.Bind("Awards", "ShowPlaque", true, "Put the Employee of the Quota plaque on the ship wall until the next quota.");
            ShowFinal = Config.Bind("Awards", "ShowFinalAwards", true, "Show the Final awards for the whole run on the game-over screen when the crew is fired.");
            SoundVolume = Config.Bind("Awards", "SoundVolume", 1f, new ConfigDescription("Volume of the reel's jingle, card dings and Christmas sleigh bells (0 = off).", new AcceptableValueRange<float>(0f, 1f)));
            Christmas = new Holiday(Config, Logger, PluginInfo.Name);
            // Xmas.OnChanged is subscribed here, so it runs on every change the holiday helper
            // raises from now on.
            Christmas.Changed += Xmas.OnChanged;

            _harmony.PatchAll(typeof(Plugin).Assembly);
            // The menu is only a soft dependency, so the add-on loads without it, and the menu
            // hooks are registered only when the menu plugin is in the chainloader.
            if (Chainloader.PluginInfos.ContainsKey(MenuHooks.ModMenuGuid)) MenuHooks.Register();

            var go = new GameObject("CrewAwards.Runner");
            // DontDestroyOnLoad keeps the runner alive across scene loads, and HideAndDontSave
            // keeps it out of the hierarchy and out of saved scenes.
            DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<Runner>();
            Log.LogInfo(PluginInfo.Name + " " + PluginInfo.Version + " loaded.");
        }
    }
}
