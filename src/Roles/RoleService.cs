using System;
using System.Collections.Generic;
using LastLie.Core;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Utilities;
using Unity.Netcode;

namespace LastLie.Roles
{
    /// <summary>
    /// Pure selection logic, separate from networking.
    /// </summary>
    public static class RoleAssigner
    {
        /// <summary> Random key other than <paramref name="previousLiarKey"/>, so the same
        /// person is not Liar twice in a row while anyone else is playing. </summary>
        public static string PickLiar(IReadOnlyList<string> playerKeys, string previousLiarKey, Random rng)
        {
            if (playerKeys == null || playerKeys.Count == 0) throw new ArgumentException("No players to pick from");
            // With one player that player is always Liar, even if they were Liar last round.
            if (playerKeys.Count == 1) return playerKeys[0];
            var eligible = new List<string>(playerKeys.Count);
            foreach (var k in playerKeys) if (k != previousLiarKey) eligible.Add(k);
            // Only reached when every key equals the previous liar's key, for example duplicate
            // keys.
            if (eligible.Count == 0) eligible.AddRange(playerKeys); // safety
            return eligible[rng.Next(eligible.Count)];
        }
    }

    /// <summary>
    /// Server assigns roles at round start and sends each player its role through a private RPC.
    /// The server never broadcasts a role.
    /// </summary>
    public partial class RoleService : NetworkBehaviour
    {
        public static event Action<RoleType> LocalRoleChanged;

        public RoleType LocalRole { get; private set; } = RoleType.None;
        public bool LocalIsLiar => LocalRole == RoleType.Liar;
        public RoleDefinition LocalDefinition => GameDatabase.Instance.GetRole(LocalRole);
        public ServerPlayer ServerLiar { get; private set; }

        private GameSession _session;
        private string _previousLiarKey;

        private void Awake() => _session = GetComponent<GameSession>();

        public override void OnNetworkDespawn()
        {
            LocalRole = RoleType.None;
            LocalRoleChanged?.Invoke(RoleType.None);
        }

        /// <summary>Server only. Assigns roles from the current participant set for the next round.</summary>
        public void ServerAssign(List<ServerPlayer> participants)
        {
            ServerLiar = null;
            if (participants.Count == 0) return;
            // Throws on an empty list, which the count check above keeps from happening.
            var key = RoleAssigner.PickLiar(participants.ConvertAll(p => p.Key), _previousLiarKey, _session.Rng);
            var forced = CommandLineArgs.Get("-forceliar");
            // A -forceliar name on the command line overrides the random pick when it matches a
            // participant's name.
            var forcedPlayer = forced != null ? participants.Find(p => p.Name == forced) : null;
            if (forcedPlayer != null) key = forcedPlayer.Key;
            // Stores the liar actually chosen, forced or not, so the next round avoids that key.
            _previousLiarKey = key;
            foreach (var p in participants)
            {
                p.Role = p.Key == key ? RoleType.Liar : RoleType.Citizen;
                if (p.Role == RoleType.Liar) ServerLiar = p;
                // Each role is sent privately to its own player; disconnected players are skipped
                // and can be resent to later.
                ServerResend(p);
            }
            QaLog.Info("ROLE", $"Assigned roles to {participants.Count} players, liar count = 1 ({ServerLiar?.Name})");
        }

        /// <summary>Server only. (Re)sends the assigned role to one connected player.</summary>
        public void ServerResend(ServerPlayer p)
        {
            // Players without a role or without a connection get nothing.
            if (!p.Connected || p.Role == RoleType.None) return;
            AssignRoleRpc(p.Role, RpcTarget.Single(p.ClientId, RpcTargetUse.Temp));
        }

        /// <summary>Server only. Forgets roles at round end/abort.</summary>
        public void ServerClearAll()
        {
            ServerLiar = null;
            foreach (var p in _session.Registry.All) p.Role = RoleType.None;
            ClearRoleRpc();
        }

        /// <summary>Server only. Logs the Liar's identity.</summary>
        public void ServerRevealAll()
        {
            QaLog.Info("ROLE", "Revealed liar " + ServerLiar?.Name);
        }

        // ---------- RPCs ----------

        [Rpc(SendTo.ClientsAndHost)]
        private void ClearRoleRpc(RpcParams rpcParams = default)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            // Skips the event when the role is already cleared, so listeners are not notified
            // twice.
            if (LocalRole == RoleType.None) return;
            LocalRole = RoleType.None;
            LocalRoleChanged?.Invoke(RoleType.None);
        }
    }
}
