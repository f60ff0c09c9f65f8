// Stand-in for Unity Netcode's NetworkManager. There is no network: the host's part starts it as host or client and
// connects remote clients by id (ConnectClient, stand-in only).
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour
{
    public const ulong ServerClientId = 0;
    public static NetworkManager Singleton { get; private set; }

    private readonly List<ulong> _clients = new();
    public bool IsListening { get; private set; }
    public bool IsServer { get; private set; }
    public IReadOnlyList<ulong> ConnectedClientsIds => _clients;
    public CustomMessagingManager CustomMessagingManager { get; private set; }

    private void Awake() => Singleton = this;

    public bool StartHost()
    {
        Begin(true);
        _clients.Add(ServerClientId);
        return true;
    }

    public bool StartClient()
    {
        Begin(false);
        return true;
    }

    private void Begin(bool server)
    {
        _clients.Clear();
        IsListening = true;
        IsServer = server;
        CustomMessagingManager = new CustomMessagingManager();
    }

    // Stand-in only: a remote machine with this client id joins.
    public void ConnectClient(ulong id)
    {
        if (!_clients.Contains(id)) _clients.Add(id);
    }
}
