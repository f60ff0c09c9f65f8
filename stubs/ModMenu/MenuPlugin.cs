// Stand-in for the maker's mod-menu plug-in: only its identity, so the Chainloader lists it.
using BepInEx;

namespace ModMenu;

[BepInPlugin("zenlebex.lethalcompany.modmenu", "ModMenu", "1.0.0")]
public class MenuPlugin : BaseUnityPlugin { }
