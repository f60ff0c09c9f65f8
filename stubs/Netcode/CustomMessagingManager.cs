// Stand-in for Unity Netcode's CustomMessagingManager (named messages). There is no network: SendNamedMessage records
// each message in Sent, and Deliver (stand-in only) hands a message from another machine to its registered handler.
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Netcode;

public class CustomMessagingManager
{
    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader reader);

    private readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new();

    // Stand-in only: every message sent, in order.
    public List<(string Name, ulong Target, byte[] Bytes)> Sent { get; } = new();

    public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate handler) => _handlers[name] = handler;

    public void SendNamedMessage(string name, ulong clientId, FastBufferWriter writer, NetworkDelivery delivery = NetworkDelivery.ReliableSequenced)
        => Sent.Add((name, clientId, writer.ToArray()));

    // Stand-in only: the message arrives from `sender`; false when no handler is registered under the name.
    public bool Deliver(string name, ulong sender, byte[] bytes)
    {
        if (!_handlers.TryGetValue(name, out var handler)) return false;
        handler(sender, new FastBufferReader(bytes, Allocator.Temp));
        return true;
    }
}
