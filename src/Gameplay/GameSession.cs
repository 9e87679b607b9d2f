/*
 * Runs one networked match session: on spawn it publishes itself as Instance, and on the server it
 * hooks the connection callbacks and seats every client that is already connected. The server
 * keeps its own ServerPlayer records in Registry and copies them into the replicated Players list
 * through SyncRoster, whose changes raise RosterChanged on every peer. Joins go through
 * ServerOnClientReady, which either lets a disconnected record with the same player key reclaim
 * its seat or creates a new record, then spawns a player object. Client requests arrive as server
 * RPCs that look up the sender's record; ready, colour and rename only act in the lobby phase,
 * while start and emergency meetings are handed to the match state machine.
 */
using LastLie.Art;
using LastLie.Core;
using LastLie.Data;
using LastLie.Events;
using LastLie.Map;
using LastLie.Networking;
using LastLie.Players;
using LastLie.Roles;
using LastLie.Sabotage;
using LastLie.Tasks;
using LastLie.Utilities;
using LastLie.Voting;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace LastLie.Gameplay
{
    /// <summary>
    /// One per match, spawned by the server. Owns the roster, the state machine and every service.
    /// All game RPCs live here.
    /// </summary>
    [RequireComponent(typeof(MatchStateMachine), typeof(RoleService), typeof(TaskService))]
    [RequireComponent(typeof(SabotageService), typeof(EventService), typeof(VotingService))]
    [RequireComponent(typeof(ChatService))]
    public partial class GameSession : NetworkBehaviour
    {
        /// <summary>
        /// Set in OnNetworkSpawn and cleared on despawn only if it still points at this session, so
        /// a newer session is not wiped by an older one going away.
        /// </summary>
        public static GameSession Instance { get; private set; }
        public static event System.Action<GameSession> Spawned;
        public static event System.Action Despawned;
        /// <summary>The single global toast bus.</summary>
        public static event System.Action<string, ToastStyle> Toast;
        /// <summary>
        /// Raised once on spawn and on every change to Players, so clients as well as the server
        /// can refresh roster views from it.
        /// </summary>
        public event System.Action RosterChanged;

        public MatchStateMachine Match { get; private set; }
        public RoleService Roles { get; private set; }
        public TaskService Tasks { get; private set; }
        public SabotageService Sabotage { get; private set; }
        public EventService Events { get; private set; }
        public VotingService Voting { get; private set; }
        public ChatService Chat { get; private set; }

        /// <summary>
        /// Server-side records that hold the full state; Players is rebuilt from them index for
        /// index by SyncRoster.
        /// </summary>
        public readonly ServerPlayerRegistry Registry = new();
        public readonly System.Random Rng = new();

        /// <summary>
        /// Created in Awake rather than on spawn, because Netcode requires network lists to exist
        /// before the object is spawned.
        /// </summary>
        public NetworkList<PlayerInfo> Players;
        /// <summary>
        /// Built on first access and then cached, so quick-mode timings are applied once per
        /// session.
        /// </summary>
        public GameConfig Config => _config ??= BuildConfig();

        GameConfig _config;

        void Awake()
        {
            Players = new NetworkList<PlayerInfo>();

            Match = GetComponent<MatchStateMachine>();
            Roles = GetComponent<RoleService>();
            Tasks = GetComponent<TaskService>();
            Sabotage = GetComponent<SabotageService>();
            Events = GetComponent<EventService>();
            Voting = GetComponent<VotingService>();
            Chat = GetComponent<ChatService>();
        }

        /// <summary>
        /// In quick mode the shared config is cloned before its timings are shortened, so the
        /// database asset itself stays unchanged.
        /// </summary>
        static GameConfig BuildConfig()
        {
            var cfg = GameDatabase.Config;
            if (!CommandLineArgs.Quick) return cfg;
            var quick = Object.Instantiate(cfg);
            quick.startingCountdown = 1f;
            quick.roleReveal = 2f;
            quick.gameplay = 40f;
            quick.discussion = 6f;
            quick.voting = 10f;
            quick.result = 4f;
            quick.firstEventDelay = 4f;
            quick.eventInterval = new Vector2(6f, 8f);
            quick.emergencyMeetingUnlockDelay = 3f;
            quick.reconnectGrace = 15f;
            return quick;
        }

        public override void OnNetworkSpawn()
        {
            Instance = this;
            Players.OnListChanged += OnPlayersChanged;

            // The connected callback and scene-sync completion both route to ServerOnClientReady;
            // a second call for the same client returns early because Registry already holds it.
            if (IsServer)
            {
                ConnectionService.Instance.ApprovalFilter = FilterJoin;
                NetworkManager.OnClientConnectedCallback += ServerOnClientReady;
                NetworkManager.OnClientDisconnectCallback += ServerOnClientDisconnected;
                NetworkManager.SceneManager.OnSynchronizeComplete += ServerOnClientReady;
                // Seats clients, including the host, that connected before this object spawned and
                // so missed the callbacks.
                foreach (var id in NetworkManager.ConnectedClientsIds) ServerOnClientReady(id);
            }

            Spawned?.Invoke(this);
            RosterChanged?.Invoke();
        }

        public override void OnNetworkDespawn()
        {
            Players.OnListChanged -= OnPlayersChanged;
            // NetworkManager can already be gone during shutdown, so unhooking is skipped then.
            if (IsServer && NetworkManager != null)
            {
                if (ConnectionService.Instance != null) ConnectionService.Instance.ApprovalFilter = null;
                NetworkManager.OnClientConnectedCallback -= ServerOnClientReady;
                NetworkManager.OnClientDisconnectCallback -= ServerOnClientDisconnected;
                if (NetworkManager.SceneManager != null) NetworkManager.SceneManager.OnSynchronizeComplete -= ServerOnClientReady;
            }
            if (Instance == this) Instance = null;
            Despawned?.Invoke();
        }

        void OnPlayersChanged(NetworkListEvent<PlayerInfo> e) => RosterChanged?.Invoke();

        // --------------------------------------------------------------- lookups

        public bool TryGetPlayer(ulong clientId, out PlayerInfo info)
        {
            // Connected entries win over stale ones left behind when a seat was reused.
            foreach (var p in Players) if (p.ClientId == clientId && p.IsConnected) { info = p; return true; }
            // Falls back to a disconnected entry, so a player within the reconnect grace period is
            // still found by their last client id.
            foreach (var p in Players) if (p.ClientId == clientId) { info = p; return true; }
            info = default;
            return false;
        }
        public bool TryGetLocal(out PlayerInfo info) => TryGetPlayer(NetworkManager.LocalClientId, out info);
        public bool LocalIsAlive => TryGetLocal(out var me) && me.IsAlive;
        /// <summary>
        /// Returns "?" for ids with no roster entry, for example a client that has already been
        /// removed.
        /// </summary>
        public string NameOf(ulong clientId) => TryGetPlayer(clientId, out var p) ? p.Name.ToString() : "?";

        // ----------------------------------------------------------------- joining

        string FilterJoin(ConnectionPayload payload)
        {
            // Mid-game joiners are allowed: they become spectators; everything is handled in
            // ServerOnClientReady.
            return null;
        }

        /// <summary>
        /// Returns early if the client is already seated or has since left, so duplicate or late
        /// callbacks add nothing.
        /// </summary>
        void ServerOnClientReady(ulong clientId)
        {
            if (!IsServer || Registry.ByClient(clientId) != null) return;
            if (!NetworkManager.ConnectedClients.ContainsKey(clientId)) return;

            // Without a stored payload the key is derived from the client id, so such clients
            // never match an older record.
            var payload = ConnectionService.Instance.GetPayload(clientId)
                          ?? new ConnectionPayload { name = "Player", playerKey = $"anon-{clientId}", version = Application.version };
            var key = payload.playerKey;
            var rec = Registry.ByKey(key);
            // The same install connecting twice (two tabs, or the dev ParrelSync clone):
            // only the first instance owns the key; a second one is treated as a fresh player.
            if (rec != null && rec.Connected) { key = $"{key}#{clientId}"; rec = Registry.ByKey(key); }
            // Whether the match is in the lobby decides if a new player takes part or only
            // watches.
            var lobby = Match.Current == MatchPhase.Lobby;
            // A disconnected record survives only for a participant who left outside the lobby, so
            // this is a reclaim of such a seat. Example: key "abc" disconnected keeps role and
            // participant flag; if "abc" were still connected the key would have become "abc#5"
            // for client 5.
            bool reconnect = rec != null && !rec.Connected;

            if (reconnect)
            {
                rec.ClientId = clientId;
                rec.Connected = true;
                QaLog.Info("RECONNECT", $"{rec.Name} reclaimed seat (role kept: {rec.Role}, participant {rec.Participant})");
            }
            else
            {
                // New records take part and start alive only in the lobby; players who join
                // mid-match become non-participating, dead spectators.
                rec = new ServerPlayer
                {
                    Key = key,
                    ClientId = clientId,
                    Name = UniqueName(payload.name, null),
                    Color = FreeColor(null),
                    IsHost = clientId == NetworkManager.ServerClientId,
                    Connected = true,
                    Participant = lobby,
                    Alive = lobby,
                    MeetingsLeft = Config.emergencyMeetingsPerPlayer,
                    Look = Appearance.Decode(payload.look),
                };
                Registry.Add(rec);
                QaLog.Info("JOIN", $"{rec.Name} (client {clientId}) joined{(lobby ? "" : " as spectator")}. Connected={Registry.CountConnected()}");
            }

            // Skipped inside SpawnPlayerObject when the client already has a player object.
            SpawnPlayerObject(rec);
            SyncRoster();

            if (reconnect)
            {
                // The record's client id changed above, so each service is asked to resend this
                // record's state to the new connection.
                Roles.ServerResend(rec);
                Tasks.ServerResend(rec);
                Sabotage.ServerResend(rec);
                Chat.ServerSystem($"{rec.Name} reconnected.");
            }
            else
            {
                Chat.ServerSystem(lobby ? $"{rec.Name} joined the room." : $"{rec.Name} joined as a spectator.");
            }
        }

        /// <summary>
        /// The record keeps its disconnect time for the grace period and is removed only in the
        /// lobby or for spectators.
        /// </summary>
        void ServerOnClientDisconnected(ulong clientId)
        {
            if (!IsServer) return;
            var rec = Registry.ByClient(clientId);
            if (rec == null) return;
            rec.Connected = false;
            rec.DisconnectedAt = NetClock.Now;

            // Lobby joiners who leave free their seat; in-game they keep one for the grace period.
            if (Match.Current == MatchPhase.Lobby || !rec.Participant) Registry.Remove(rec);

            QaLog.Info("LEAVE", $"{rec.Name} disconnected during {Match.Current}. Connected={Registry.CountConnected()}");
            SyncRoster();
            Chat.ServerSystem($"{rec.Name} left.");
            // Called after any removal, with the record itself, so the state machine can react
            // even when the seat was freed.
            Match.ServerOnPlayerDisconnected(rec);
        }

        void SpawnPlayerObject(ServerPlayer rec)
        {
            if (NetworkManager.ConnectedClients[rec.ClientId].PlayerObject != null) return;
            // The spawn slot is the record's position among connected records, the same ordering
            // TeleportToSpawns uses.
            var spawn = SpawnPoint.GetSpawn(Registry.Where(p => p.Connected).IndexOf(rec));
            var obj = Instantiate(GameDatabase.Instance.playerPrefab, spawn.position, spawn.rotation);
            obj.GetComponent<NetworkObject>().SpawnAsPlayerObject(rec.ClientId, true);
        }

        /// <summary>
        /// Example: if "Alexander the Great" is taken it is cut to "Alexander th", then "Alexander
        /// th 2" up to "Alexander th 99" are tried, and after that a random suffix from 100 to 998
        /// is used.
        /// </summary>
        string UniqueName(string requested, ServerPlayer except)
        {
            var name = TextUtil.SanitizeName(requested);
            if (!Registry.NameTaken(name, except)) return name;

            if (name.Length > 12) name = name[..12];
            for (int n = 2; n < 100; n++)
            {
                var candidate = $"{name} {n}";
                if (!Registry.NameTaken(candidate, except)) return candidate;
            }
            return $"{name} {Rng.Next(100, 999)}";
        }

        /// <summary>
        /// Picks the lowest palette index nobody else holds; when all are taken a random index is
        /// shared.
        /// </summary>
        byte FreeColor(ServerPlayer except)
        {
            for (byte c = 0; c < PlayerColors.Palette.Length; c++)
                if (!Registry.ColorTaken(c, except)) return c;
            return (byte)Rng.Next(PlayerColors.Palette.Length);
        }

        /// <summary>
        /// Updates Players in place, writing only entries that differ, appending new ones and
        /// trimming the tail, so unchanged entries send no network changes. Removing a record from
        /// the middle shifts every later entry, and those all get rewritten.
        /// </summary>
        public void SyncRoster()
        {
            if (!IsServer) return;
            var all = Registry.All;
            for (int i = 0; i < all.Count; i++)
            {
                var info = all[i].ToInfo();
                if (i < Players.Count)
                {
                    if (!Players[i].Equals(info)) Players[i] = info;
                }
                else Players.Add(info);
            }
            while (Players.Count > all.Count) Players.RemoveAt(Players.Count - 1);
        }

        public NetworkObject PlayerObjectOf(ServerPlayer rec)
        {
            // Disconnected records have no usable player object even if the client id is still
            // known.
            if (rec == null || !rec.Connected) return null;
            return NetworkManager.ConnectedClients.TryGetValue(rec.ClientId, out var c) ? c.PlayerObject : null;
        }

        public bool TryGetPosition(ServerPlayer rec, out Vector3 pos)
        {
            var obj = PlayerObjectOf(rec);
            pos = obj != null ? obj.transform.position : default;
            return obj != null;
        }

        /// <summary>Server-side horizontal distance check, with the configured tolerance.</summary>
        public bool IsInRange(ServerPlayer rec, Vector3 target, float range)
        {
            if (!TryGetPosition(rec, out var pos)) return false;
            // Heights are flattened so only horizontal distance counts. Example: range 2 with a
            // tolerance of 0.5 accepts up to 2.5 units.
            pos.y = target.y = 0f;
            return Vector3.Distance(pos, target) <= range + Config.serverRangeTolerance;
        }

        /// <summary>
        /// The index advances only for connected records, matching the order used for initial
        /// spawns.
        /// </summary>
        public void TeleportToSpawns()
        {
            int i = 0;
            foreach (var rec in Registry.All)
            {
                if (!rec.Connected) continue;
                var obj = PlayerObjectOf(rec);
                var spawn = SpawnPoint.GetSpawn(i++);
                if (obj != null && obj.TryGetComponent<PlayerController>(out var pc))
                    pc.TeleportRpc(spawn.position, spawn.rotation.eulerAngles.y);
            }
        }

        // ------------------------------------------------------------ notifications

        public void ToastTo(ulong clientId, string message, ToastStyle style = ToastStyle.Info)
            => ToastRpc(TextUtil.Sanitize(message, 100, 120), style, RpcTarget.Single(clientId, RpcTargetUse.Temp));

        /// <summary>
        /// Messages are passed through TextUtil.Sanitize before broadcast, as in ToastTo.
        /// </summary>
        public void ToastAll(string message, ToastStyle style = ToastStyle.Info)
            => ToastAllRpc(TextUtil.Sanitize(message, 100, 120), style);

        /// <summary>
        /// The host announces that the room is closing before tearing the session down, so peers
        /// can show why they were disconnected.
        /// </summary>
        public void NotifyHostClosing()
        {
            // The RPC can only be sent while this object is spawned, and only the host announces
            // closing.
            if (IsServer && IsSpawned) HostClosingRpc();
        }

        [Rpc(SendTo.NotServer)]
        void HostClosingRpc(RpcParams rpcParams = default)
        {
            // Only the server may set the disconnect reason, so another peer cannot push a false
            // message.
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            if (ConnectionService.Instance != null)
                ConnectionService.Instance.PendingDisconnectReason = "The host closed the room.";
        }

        // ---------------------------------------------------------------- actions

        public void RequestReady(bool ready) => SetReadyRpc(ready);
        public void RequestColorChange() => CycleColorRpc();
        /// <summary>
        /// Names travel as a 32-byte fixed string; the server still cleans and deduplicates them in
        /// UniqueName.
        /// </summary>
        public void RequestRename(string name) => RenameRpc(TextUtil.ToFixed32(name));
        public void RequestStart() => StartGameRpc();
        public void RequestAppearance(Appearance look) => SetAppearanceRpc(look);
        public void RequestEmergencyMeeting() => EmergencyMeetingRpc();

        [Rpc(SendTo.Server)]
        void SetReadyRpc(bool ready, RpcParams rpcParams = default)
        {
            var rec = Registry.ByClient(rpcParams.Receive.SenderClientId);
            if (rec == null || Match.Current != MatchPhase.Lobby) return;
            rec.Ready = ready;
            SyncRoster();
        }

        [Rpc(SendTo.Server)]
        void CycleColorRpc(RpcParams rpcParams = default)
        {
            var rec = Registry.ByClient(rpcParams.Receive.SenderClientId);
            if (rec == null || Match.Current != MatchPhase.Lobby) return;
            // Steps forward from the current colour and wraps. Example: with 8 colours, current 6
            // and 7 taken, the player gets 0; if every other colour is taken, the colour stays.
            for (int step = 1; step < PlayerColors.Palette.Length; step++)
            {
                int c = (rec.Color + step) % PlayerColors.Palette.Length;
                if (Registry.ColorTaken(c, rec)) continue;
                rec.Color = (byte)c;
                break;
            }
            SyncRoster();
        }

        [Rpc(SendTo.Server)]
        void RenameRpc(FixedString32Bytes name, RpcParams rpcParams = default)
        {
            var rec = Registry.ByClient(rpcParams.Receive.SenderClientId);
            if (rec == null || Match.Current != MatchPhase.Lobby) return;
            rec.Name = UniqueName(name.ToString(), rec);
            SyncRoster();
        }

        [Rpc(SendTo.Server)]
        void StartGameRpc(RpcParams rpcParams = default)
        {
            var sender = rpcParams.Receive.SenderClientId;
            // Only the host's own client may start the match.
            if (sender != NetworkManager.ServerClientId) { QaLog.Rejected("START", $"client {sender} is not the host"); return; }
            // The state machine's refusal reason is shown only to the host who asked.
            if (!Match.ServerTryStart(out var reason)) ToastTo(sender, reason, ToastStyle.Warning);
        }

        [Rpc(SendTo.Server)]
        void EmergencyMeetingRpc(RpcParams rpcParams = default)
        {
            var sender = rpcParams.Receive.SenderClientId;
            var rec = Registry.ByClient(sender);
            // Requests from clients without a record, such as ones already removed, are ignored.
            if (rec == null) return;
            if (!Match.ServerTryEmergencyMeeting(rec, out var reason)) ToastTo(sender, reason, ToastStyle.Warning);
        }
    }
}
