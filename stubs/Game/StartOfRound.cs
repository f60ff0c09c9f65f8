// Stand-in for the game's StartOfRound (the ship and the round). Fields hold what a run puts in them; the patched
// methods exist, are never inlined, and do nothing here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public Dictionary<ulong, int> ClientPlayerList = new();
    public PlayerControllerB localPlayerController;
    public bool shipHasLanded;
    public bool inShipPhase;
    public int collidersAndRoomMaskAndDefault;
    public ManualCameraRenderer mapScreen;
    public TextMeshProUGUI screenLevelDescription;
    public Transform elevatorTransform;
    public BoxCollider shipInnerRoomBounds;
    public AudioSource speakerAudioSource;
    public EndOfGameStats gameStats = new();

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndOfGame() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShipHasLeft() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FirePlayersAfterDeadlineClientRpc() { }
}
