// Stand-in for BepInEx's Chainloader (the mod loader). Load (stand-in only) loads the given plug-in
// types in order as the loader does: each one's info goes into PluginInfos, then the plug-in is added to a new
// GameObject, so its Awake runs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    public static BaseUnityPlugin[] Load(params Type[] pluginTypes)
    {
        var loaded = new BaseUnityPlugin[pluginTypes.Length];
        for (int i = 0; i < pluginTypes.Length; i++)
        {
            var meta = pluginTypes[i].GetCustomAttribute<BepInPlugin>();
            var info = new PluginInfo { Metadata = meta };
            PluginInfos[meta.GUID] = info;
            info.Instance = loaded[i] = (BaseUnityPlugin)new GameObject(meta.Name).AddComponent(pluginTypes[i]);
        }
        return loaded;
    }
}
