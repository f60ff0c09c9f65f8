// Stand-in for BepInEx's PluginInfo: a loaded plug-in's attribute and instance, as the Chainloader keeps them.
namespace BepInEx;

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
}
