// Stand-in for Unity Netcode's NetworkDelivery (how a message travels); kept with each sent message, nothing more.
namespace Unity.Netcode;

public enum NetworkDelivery { ReliableSequenced, ReliableFragmentedSequenced }
