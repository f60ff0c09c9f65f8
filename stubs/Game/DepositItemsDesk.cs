// Stand-in for the game's DepositItemsDesk (the sell desk): the object that holds the items placed on it.
using Unity.Netcode;
using UnityEngine;

public class DepositItemsDesk : NetworkBehaviour
{
    public GameObject deskObjectsContainer;
}
