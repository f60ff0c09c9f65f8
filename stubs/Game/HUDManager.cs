// Stand-in for the game's HUDManager. No HUD is drawn: DisplayTip and ShowPlayersFiredScreen do nothing here.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;

    public bool displayingNewQuota;
    public AudioSource UIAudio;

    private void Awake() => Instance = this;

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1") { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowPlayersFiredScreen(bool show) { }
}
