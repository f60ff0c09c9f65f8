// Stand-in for the game's GameNetworkManager: the local player and the save file's name. SaveGame and
// ResetSavedGameValues exist for the mod's patches and do nothing here.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;
    public string currentSaveFileName;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues() { }
}
