// Stand-in for the game's player (GameNetcodeStuff.PlayerControllerB). DamagePlayer lowers health (death at 0) and
// SetItemInElevator sets the item's place, the game's part that the mod's patches read back.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff;

public class PlayerControllerB : NetworkBehaviour
{
    public string playerUsername;
    public ulong playerSteamId;
    public int health = 100;
    public bool isPlayerDead;
    public bool isPlayerControlled;
    public bool inVehicleAnimation;
    public bool isInHangarShipRoom;
    public bool isInsideFactory;
    public Light helmetLight;
    public Camera gameplayCamera;
    public GrabbableObject[] ItemSlots = new GrabbableObject[4];
    public GrabbableObject currentlyHeldObjectServer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DamagePlayer(int damageNumber)
    {
        health -= damageNumber;
        if (health > 0) return;
        health = 0;
        isPlayerDead = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetItemInElevator(bool droppedInShipRoom, bool droppedInElevator, GrabbableObject gObject)
    {
        gObject.isInShipRoom = droppedInShipRoom;
        gObject.isInElevator = droppedInElevator;
    }
}
