/*
 * Carries award data between the host and modded clients over Unity Netcode named messages.
 * Register installs four handlers once per messaging manager, and each handler checks the local
 * role because both ends register all four. A client sends an empty hello once its local player is
 * controlled; the host then marks it as modded and replies with the current tally and results.
 * Clients send per-day numeric tallies to the host, and the host sends serialized tallies and
 * award text only to clients it has marked as modded. Data received from the host is kept in
 * static strings that OnSessionStart clears.
 */
using GameNetcodeStuff;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace CrewAwards
{
    // ------------------------------------------------------------- messages
    /// <summary>
    /// Named messages between host and modded clients: clients say hello and
    /// send their day tallies; the host answers with the running tally and the
    /// award results.
    /// </summary>
    internal static class Net
    {
        internal const string Hello = "CrewAwards.Hello";
        internal const string Day = "CrewAwards.Day";
        internal const string Tally = "CrewAwards.Tally";
        internal const string AwardsMsg = "CrewAwards.Awards";
        /// <summary>
        /// Written first in each Day payload; a mismatch on the host only logs a warning.
        /// </summary>
        internal const byte DayVersion = 1;

        /// <summary>
        /// Compared by reference so that Register runs again when the NetworkManager has a new
        /// messaging manager, and returns early otherwise.
        /// </summary>
        private static CustomMessagingManager _registeredOn;
        internal static int TalliesReceived;
        internal static int AwardsReceived;
        private static bool _helloSent;

        /// <summary>
        /// These four fields hold the client's copies of host-sent strings and are only filled on
        /// non-host peers; ResultText and HistoryText pick the host or client copy by role.
        /// </summary>
        internal static string ClientLive = "";
        internal static string ClientLast = "";
        internal static string ClientResult = "";
        internal static string ClientHistory = "";

        internal static NetworkManager NM => NetworkManager.Singleton;

        internal static bool Online => NM != null && NM.IsListening && NM.CustomMessagingManager != null;

        internal static bool IsHost => Online && NM.IsServer;

        internal static string ResultText => IsHost ? Host.LastResult : ClientResult;

        internal static string HistoryText => IsHost ? Host.History : ClientHistory;

        /// <summary>
        /// Leaves _registeredOn alone, so handlers already installed stay registered across
        /// sessions.
        /// </summary>
        internal static void OnSessionStart()
        {
            ClientLive = "";
            ClientLast = "";
            TalliesReceived = 0;
            AwardsReceived = 0;
            ClientResult = "";
            ClientHistory = "";
            _helloSent = false;
        }

        // -- handlers ------------------------------------------------------------

        internal static void Register()
        {
            var nm = NM;
            if (nm == null || nm.CustomMessagingManager == null || ReferenceEquals(_registeredOn, nm.CustomMessagingManager)) return;

            var cmm = nm.CustomMessagingManager;

            cmm.RegisterNamedMessageHandler(Hello, (sender, reader) =>
            {
                if (!IsHost) return;
                // Adding the sender makes it a target for BroadcastTally and BroadcastAwards.
                Host.Modded.Add(sender);
                Host.Log($"client {sender} has Crew Awards");
                SendTallyTo(sender);
                // Sends live=false, so the joining client shows the Plaque directly instead of
                // queuing the Reel.
                SendAwardsTo(sender, false);
            });

            cmm.RegisterNamedMessageHandler(Day, (sender, reader) =>
            {
                if (!IsHost) return;
                reader.ReadValueSafe(out byte version);
                // The count is a single byte; for example, a count of 3 reads exactly three
                // doubles after the two header bytes.
                reader.ReadValueSafe(out byte count);
                var values = new double[count];
                for (int i = 0; i < count; i++) reader.ReadValueSafe(out values[i]);
                if (version != DayVersion)
                    Plugin.Log.LogWarning($"CrewAwards: day tally v{version} from client {sender} (we read v{DayVersion}); using it as far as it matches");
                // Receiving a Day message also marks the sender as modded, even if its hello never
                // arrived.
                Host.Modded.Add(sender);
                Host.OnDayTally(sender, Host.PlayerOf(sender), values);
            });

            cmm.RegisterNamedMessageHandler(Tally, (sender, reader) =>
            {
                if (IsHost) return;
                reader.ReadValueSafe(out string live);
                reader.ReadValueSafe(out string last);
                ClientLive = live;
                ClientLast = last;
                TalliesReceived++;
                Host.Log($"tally from the host ({TalliesReceived})");
            });

            cmm.RegisterNamedMessageHandler(AwardsMsg, (sender, reader) =>
            {
                if (IsHost) return;
                reader.ReadValueSafe(out string result);
                reader.ReadValueSafe(out string history);
                reader.ReadValueSafe(out bool live);
                ClientResult = result;
                ClientHistory = history;
                AwardsReceived++;
                Host.Log($"awards from the host ({AwardsReceived}, {(live ? "quota just closed" : "on join")})");
                // Awards from a quota that just closed are queued for the Reel, while awards sent
                // on join go straight to the Plaque.
                if (live) { Reel.Queue(AwardsResult.Parse(result)); return; }
                Plaque.Show(AwardsResult.Parse(result));
            });

            _registeredOn = cmm;
            // Reset so that the client says hello again on the newly registered manager.
            _helloSent = false;
            Plugin.Log.LogInfo("CrewAwards: messages registered.");
        }

        // -- client -> host ------------------------------------------------------

        internal static void TickHello()
        {
            if (_helloSent || !Online || IsHost) return;
            var gnm = GameNetworkManager.Instance;
            PlayerControllerB me = gnm != null ? gnm.localPlayerController : null;
            // Returns without setting _helloSent, so a later call can retry once the player is
            // controlled.
            if (me == null || !me.isPlayerControlled) return;

            // Nothing is written, so the message name alone is the signal.
            using (var w = new FastBufferWriter(8, Allocator.Temp))
            {
                NM.CustomMessagingManager.SendNamedMessage(Hello, NetworkManager.ServerClientId, w, NetworkDelivery.ReliableSequenced);
                _helloSent = true;
            }
        }

        internal static void SendDayTally(double[] v)
        {
            if (!Online) return;
            // The host does not message itself; it feeds its own tally in directly, using the
            // server client id and the local player.
            if (IsHost)
            {
                var gnm = GameNetworkManager.Instance;
                Host.OnDayTally(NetworkManager.ServerClientId, gnm != null ? gnm.localPlayerController : null, v);
                return;
            }

            // The capacity is 16 bytes plus 8 per value; for example, 4 values give 48 bytes,
            // which covers the 2 header bytes and 32 bytes of doubles.
            using (var w = new FastBufferWriter(16 + v.Length * 8, Allocator.Temp))
            {
                w.WriteValueSafe(DayVersion);
                w.WriteValueSafe((byte)v.Length);
                foreach (var value in v) w.WriteValueSafe(value);
                NM.CustomMessagingManager.SendNamedMessage(Day, NetworkManager.ServerClientId, w, NetworkDelivery.ReliableSequenced);
            }
        }

        // -- host -> clients -----------------------------------------------------

        internal static void BroadcastTally()
        {
            if (!IsHost) return;
            // Skips the host's own id and any client that has not identified itself as modded.
            foreach (var cid in NM.ConnectedClientsIds)
                if (cid != NetworkManager.ServerClientId && Host.Modded.Contains(cid)) SendTallyTo(cid);
        }

        internal static void BroadcastAwards(bool live)
        {
            if (!IsHost) return;
            foreach (var cid in NM.ConnectedClientsIds)
                if (cid != NetworkManager.ServerClientId && Host.Modded.Contains(cid)) SendAwardsTo(cid, live);
        }

        private static void SendAwardsTo(ulong cid, bool live)
        {
            if (!IsHost || cid == NetworkManager.ServerClientId) return;
            // Starts at 1024 bytes and may grow to 65536, and fragmented delivery lets payloads
            // larger than one packet go through.
            using (var w = new FastBufferWriter(1024, Allocator.Temp, 65536))
            {
                // Null values are replaced with empty strings so the client always reads two
                // strings and a bool.
                w.WriteValueSafe(Host.LastResult ?? "");
                w.WriteValueSafe(Host.History ?? "");
                w.WriteValueSafe(live);
                NM.CustomMessagingManager.SendNamedMessage(AwardsMsg, cid, w, NetworkDelivery.ReliableFragmentedSequenced);
            }
        }

        private static void SendTallyTo(ulong cid)
        {
            if (!IsHost || cid == NetworkManager.ServerClientId) return;
            // A missing tally is sent as an empty string rather than being left out, which keeps
            // the client's two reads in step.
            string live = Host.Live?.Serialize() ?? "";
            string last = Host.Last?.Serialize() ?? "";
            using (var w = new FastBufferWriter(1024, Allocator.Temp, 65536))
            {
                w.WriteValueSafe(live);
                w.WriteValueSafe(last);
                NM.CustomMessagingManager.SendNamedMessage(Tally, cid, w, NetworkDelivery.ReliableFragmentedSequenced);
            }
        }
    }
}
