// Stand-in for Unity Netcode's NetworkBehaviour: a MonoBehaviour whose IsServer reads the NetworkManager.
using UnityEngine;

namespace Unity.Netcode;

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
}
