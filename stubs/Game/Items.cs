// Stand-ins for the game's items: GrabbableObject, its Item properties, FlashlightItem, and a body
// (RagdollGrabbableObject and its DeadBodyInfo). Fields only.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isInShipRoom;
    public bool isInElevator;
    public bool scrapPersistedThroughRounds;
    public bool deactivated;
    public bool isHeld;
    public PlayerControllerB playerHeldBy;
}

public class Item : ScriptableObject
{
    public string itemName;
    public bool isScrap;
}

public class FlashlightItem : GrabbableObject
{
    public bool isBeingUsed;
}

public class RagdollGrabbableObject : GrabbableObject
{
    public DeadBodyInfo ragdoll;
}

public class DeadBodyInfo : MonoBehaviour
{
    public PlayerControllerB playerScript;
    public bool isInShip;
}
