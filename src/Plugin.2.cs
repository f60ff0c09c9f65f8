using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CrewAwards;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "sampledev.lethalcompany.crewawards";
    public const string PluginName = "CrewAwards";
    public const string PluginVersion = "0.1.0";

    internal static ManualLogSource Log = null!;
    private readonly Harmony _harmony = new(PluginGuid);

    internal static ConfigEntry<bool> LogTally = null!;
    internal static ConfigEntry<bool> ShowReel = null!;
    internal static ConfigEntry<bool> ReelOnHud = null!;
    internal static ConfigEntry<bool> ShowPlaque = null!;
    internal static ConfigEntry<bool> ShowFinal = null!;
    internal static ConfigEntry<float> ReelDelay = null!;
    internal static ConfigEntry<float> SoundVolume = null!;

    private void Awake()
    {
        Log = Logger;
        LogTally = Config.Bind("Testing", "LogTally", false,
            "Write the quota tally to the BepInEx log each time a day is added to it (the same text as AWARDS DEBUG).");
        ShowReel = Config.Bind("Awards", "ShowReel", true,
            "Show the awards on the ship's main monitor when a quota is met (the AWARDS command works either way).");
        ReelDelay = Config.Bind("Awards", "ReelDelay", 6f, new ConfigDescription(
            "Seconds after vanilla's new-quota screen before the reel starts.", new AcceptableValueRange<float>(0, 60)));
        ReelOnHud = Config.Bind("Awards", "ReelOnHud", false,
            "Always play the reel on your HUD instead of the ship monitor (it also moves to the HUD by itself when the monitor is busy for 10 s).");
        ShowPlaque = Config.Bind("Awards", "ShowPlaque", true,
            "Put the Employee of the Quota plaque on the ship wall until the next quota.");
        ShowFinal = Config.Bind("Awards", "ShowFinalAwards", true,
            "Show the Final awards for the whole run on the game-over screen when the crew is fired.");
        SoundVolume = Config.Bind("Awards", "SoundVolume", 1f, new ConfigDescription(
            "Volume of the reel's jingle and card dings (0 = off).", new AcceptableValueRange<float>(0, 1)));

        _harmony.PatchAll(typeof(Plugin).Assembly);

        var go = new GameObject("CrewAwards.Runner");
        Object.DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        go.AddComponent<Runner>();
        Log.LogInfo(PluginName + " " + PluginVersion + " loaded.");
    }
}
