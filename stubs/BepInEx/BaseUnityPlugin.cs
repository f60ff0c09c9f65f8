// Stand-in for BepInEx's BaseUnityPlugin and Paths: a plug-in reads its own BepInPlugin attribute when made, and gets
// a log named after it and its config file, <Paths.ConfigPath>/<GUID>.cfg.
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public static class Paths
{
    // The config folder; tests point it at a temp folder.
    public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    public ManualLogSource Logger { get; }
    public ConfigFile Config { get; }

    protected BaseUnityPlugin()
    {
        var meta = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(meta.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
    }
}
