using System;
using System.Collections.Generic;
using LastLie.Data;
using LastLie.Players;
using LastLie.Utilities;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Gameplay
{
    /// <summary>
    /// One in-match text channel: players can talk in the lobby, during
    /// discussion and voting, and on the result screen, living and dead
    /// alike. It is a public channel; everything said here is kept in a
    /// short shared history.
    /// </summary>
    public class ChatService : NetworkBehaviour
    {
        public const int MaxHistory = 60;
        /// <summary>
        /// History is static, shared across instances, and cleared on despawn so one session's
        /// lines do not carry into the next.
        /// </summary>
        public static readonly List<ChatLine> History = new List<ChatLine>();

        public struct ChatLine
        {
            public string Sender;
            public int Color;
            public string Text;
            public bool System;
        }

        /// <summary>Fires once per line (chat or system) as it arrives.</summary>
        public static event Action<ChatLine> LineAdded;

        GameSession _session;
        readonly Dictionary<ulong, double> _lastSent = new Dictionary<ulong, double>();

        void Awake() => _session = GetComponent<GameSession>();

        public override void OnNetworkDespawn() => History.Clear();

        public static bool PhaseAllowsChat(MatchPhase phase)
            => phase == MatchPhase.Lobby || phase == MatchPhase.Discussion
            || phase == MatchPhase.Voting || phase == MatchPhase.Result;

        /// <summary>The one path for a player's own words: sanitized here and
        /// again on the server.</summary>
        public void Send(string text)
        {
            // Trimming on the client avoids sending empty lines; the server repeats it because
            // client input is not relied on.
            text = TextUtil.Sanitize(text, 120, 500);
            if (text.Length == 0) return;
            SendRpc(new FixedString512Bytes(text));
        }

        /// <summary>A line the SERVER speaks itself rather than relaying a
        /// player's words - the muted system style. Unlike `Send`, nothing
        /// here is sanitized or rate-limited.</summary>
        public void ServerSystem(string text)
        {
            // Only the server may speak, and only once spawned, or the RPC could not be sent.
            if (!IsServer || !IsSpawned) return;
            // A system line has an empty sender and colour 0 and is drawn in the muted style.
            LineRpc(default, 0, text.ToFixed512(), true);
        }

        [Rpc(SendTo.Server)]
        void SendRpc(FixedString512Bytes text, RpcParams rpcParams = default)
        {
            ulong client = rpcParams.Receive.SenderClientId;
            var player = _session.Registry.ByClient(client);
            // Messages from clients with no registered player are dropped.
            if (player == null) return;

            if (!PhaseAllowsChat(_session.Match.Current))
            {
                QaLog.Rejected("CHAT", $"{player.Name} chatted during {_session.Match.Current}");
                return;
            }

            double now = NetClock.Now;
            // At most one accepted line per client each half second, for example a line at 10.3
            // after one at 10.0 is dropped.
            if (_lastSent.TryGetValue(client, out var last) && now - last < 0.5)
            {
                QaLog.Rejected("CHAT", "rate limited");
                return;
            }
            // The timestamp is recorded before sanitizing, so a message that cleans to empty still
            // uses the slot.
            _lastSent[client] = now;

            string clean = TextUtil.Sanitize(text.ToString(), 120, 500);
            if (clean.Length == 0) return;

            // The name must fit FixedString32Bytes.
            LineRpc(new FixedString32Bytes(player.Name), player.Color, new FixedString512Bytes(clean), false);
        }

        [Rpc(SendTo.ClientsAndHost)]
        void LineRpc(FixedString32Bytes sender, byte color, FixedString512Bytes text, bool system, RpcParams rpcParams = default)
        {
            // Only the server speaks on this channel; a line a client sent itself is dropped.
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            var line = new ChatLine { Sender = sender.ToString(), Color = color, Text = text.ToString(), System = system };
            History.Add(line);
            // Oldest lines drop first, keeping at most 60.
            if (History.Count > MaxHistory) History.RemoveAt(0);
            LineAdded?.Invoke(line);
        }
    }
}
