/*
 * Keeps the server's list of player records, including records of players who have disconnected.
 * It answers lookups by client id or rejoin key and checks for name and color clashes. Each record
 * can also turn itself into a PlayerInfo snapshot.
 */
using System.Collections.Generic;
using LastLie.Art;
using LastLie.Core;
using LastLie.Data;

namespace LastLie.Gameplay
{
    /// <summary>Server-only record for one player. Never serialized wholesale.</summary>
    public class ServerPlayer
    {
        public string Key;          // rejoin token
        public ulong ClientId;
        public string Name;
        public byte Color;
        public bool IsHost;
        public bool Connected;
        public bool Ready;
        public bool Participant;    // had a role this round
        public bool Alive;
        public RoleType Role;
        /// <summary>
        /// Network time of the last disconnect, compared with the reconnect grace in
        /// CheckAbandonment.
        /// </summary>
        public double DisconnectedAt;
        public int Score;
        /// <summary>
        /// Coins earned this round; they are folded into Score when the round finishes.
        /// </summary>
        public int RoundCoins;
        public int MeetingsLeft;
        public bool HasVoted;
        public bool WantsSkip;
        public Appearance Look;

        /// <summary>
        /// True only for a connected participant who is still alive; meeting calls and skip
        /// counting depend on it.
        /// </summary>
        public bool CanAct => Connected && Participant && Alive;

        /// <summary>
        /// The host always appears ready, and non-participants always appear not alive.
        /// </summary>
        public PlayerInfo ToInfo() => new PlayerInfo
        {
            ClientId = ClientId,
            Name = new Unity.Collections.FixedString32Bytes(Name),
            ColorIndex = Color,
            IsHost = IsHost,
            IsReady = Ready || IsHost,
            IsConnected = Connected,
            IsAlive = Participant && Alive,
            HasVoted = HasVoted,
            WantsSkip = WantsSkip,
            Score = Score,
            Look = Look,
        };
    }

    public class ServerPlayerRegistry
    {
        readonly List<ServerPlayer> _players = new List<ServerPlayer>();

        public IReadOnlyList<ServerPlayer> All => _players;

        /// <summary>
        /// Disconnected records are skipped, so a stale ClientId on one of them is never matched.
        /// </summary>
        public ServerPlayer ByClient(ulong clientId)
        {
            foreach (var p in _players)
                if (p.Connected && p.ClientId == clientId) return p;
            return null;
        }

        /// <summary>
        /// Matches regardless of connection state, so a key finds its record even after that player
        /// has disconnected.
        /// </summary>
        public ServerPlayer ByKey(string key)
        {
            foreach (var p in _players)
                if (p.Key == key) return p;
            return null;
        }

        public void Add(ServerPlayer p) => _players.Add(p);
        public void Remove(ServerPlayer p) => _players.Remove(p);
        public int RemoveAll(System.Predicate<ServerPlayer> match) => _players.RemoveAll(match);

        public int CountConnected()
        {
            var n = 0;
            foreach (var p in _players) if (p.Connected) n++;
            return n;
        }

        /// <summary>
        /// FindAll returns a new list, so later changes to the registry do not alter it.
        /// </summary>
        public List<ServerPlayer> Where(System.Predicate<ServerPlayer> match) => _players.FindAll(match);

        /// <summary>
        /// The comparison ignores case, so "Alpha" clashes with "ALPHA"; except lets a player keep
        /// their own name.
        /// </summary>
        public bool NameTaken(string name, ServerPlayer except)
        {
            foreach (var p in _players)
                if (p != except && string.Equals(p.Name, name, System.StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Disconnected records still hold their name and color, so they count in both checks.
        /// </summary>
        public bool ColorTaken(int color, ServerPlayer except)
        {
            foreach (var p in _players)
                if (p != except && p.Color == color) return true;
            return false;
        }
    }
}
