// Stand-in for Unity Netcode's NetworkManager (+ NetworkClient, NetworkTime, NetworkSceneManager):
// host/client start and shutdown, connection approval, connected clients, server clock and
// server-driven scene loads, and the messages between peers: connection handshake and sync,
// spawns, variables, transforms, RPCs. Peers are reached only through the transport's INetLink.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public event Action OnTransportFailure;

        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; } = string.Empty;
        public NetworkSceneManager SceneManager { get; private set; }
        public RpcTarget RpcTarget { get; } = new RpcTarget();
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => _clients;
        public IReadOnlyList<ulong> ConnectedClientsIds => _clientIds;

        /// <summary>Seconds on the server's clock, which starts when the server starts.</summary>
        public NetworkTime ServerTime => new NetworkTime(IsListening ? _clock.Elapsed.TotalSeconds + _clockOffset : 0);

        internal NetworkSpawnManager SpawnManager { get; private set; }

        readonly Dictionary<ulong, NetworkClient> _clients = new Dictionary<ulong, NetworkClient>();
        readonly List<ulong> _clientIds = new List<ulong>();
        readonly Stopwatch _clock = new Stopwatch();
        INetLink _link;
        bool _shuttingDown;
        /// <summary>Client: server clock minus ours (the server's is 0).</summary>
        double _clockOffset;
        double _nextTimeSync;
        /// <summary>Client: the connection to the server was made.</summary>
        bool _connected;
        /// <summary>Client: a scene the server sent that has not loaded yet.</summary>
        string _awaitScene;

        public sealed class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public bool Pending;
            public string Reason;
        }

        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        void OnEnable() => Singleton = this;

        void OnDestroy()
        {
            Shutdown();
            if (Singleton == this) Singleton = null;
        }

        public bool StartHost()
        {
            if (!Begin(server: true)) return false;
            var response = new ConnectionApprovalResponse { Approved = true };
            if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null)
            {
                ConnectionApprovalCallback(new ConnectionApprovalRequest { ClientNetworkId = ServerClientId, Payload = NetworkConfig.ConnectionData }, response);
                if (!response.Approved) Debug.LogWarning("[Netcode] You cannot decline the host connection. The connection was automatically approved.");
            }
            AddClient(ServerClientId);
            Raise(OnClientConnectedCallback, ServerClientId);
            return true;
        }

        public bool StartClient() => Begin(server: false);

        bool Begin(bool server)
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start " + (server ? "host" : "client") + " while an instance is already running");
                return false;
            }
            _link = NetworkConfig.NetworkTransport.Open(server);
            if (_link == null) return false;
            IsListening = true;
            IsServer = server;
            IsClient = true;
            LocalClientId = 0;
            DisconnectReason = string.Empty;
            SceneManager = new NetworkSceneManager(this);
            SpawnManager = new NetworkSpawnManager(this);
            _clock.Restart();
            _clockOffset = 0;
            _nextTimeSync = 0;
            _connected = false;
            _awaitScene = null;
            PlayerLoopRunner.FrameStarted += Poll;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
            return true;
        }

        void AddClient(ulong clientId)
        {
            _clients[clientId] = new NetworkClient { ClientId = clientId };
            _clientIds.Add(clientId);
        }

        /// <summary>
        /// Per frame: handles what arrived on the link (a client stops reading while it loads a
        /// scene the server sent, so what follows finds that scene), then sends what changed.
        /// </summary>
        void Poll()
        {
            while (_link != null && _awaitScene == null && _link.TryReceive(out var e))
            {
                try { Handle(e); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            if (_link != null) SendChanges();
        }

        /// <summary>Changed network variables (the server's, or an owner's own), transforms from
        /// their authority, and on the server its clock once a second.</summary>
        void SendChanges()
        {
            foreach (var obj in new List<NetworkObject>(SpawnManager.SpawnedObjects.Values))
            {
                for (int b = 0; b < obj.Behaviours.Length; b++)
                {
                    var behaviour = obj.Behaviours[b];
                    if (behaviour is NetworkTransform nt) nt.Tick();
                    for (int v = 0; v < behaviour.NetworkVariableFields.Count; v++)
                    {
                        var variable = behaviour.NetworkVariableFields[v];
                        if (!variable.IsDirty) continue;
                        variable.IsDirty = false;
                        if (!IsServer && !obj.IsOwner) continue;
                        var w = Message(Msg.Var);
                        w.Write(obj.NetworkObjectId); w.Write((byte)b); w.Write((byte)v);
                        variable.WriteValue(w);
                        SendToPeers(Bytes(w));
                    }
                }
            }
            if (IsServer && _clock.Elapsed.TotalSeconds >= _nextTimeSync)
            {
                _nextTimeSync = _clock.Elapsed.TotalSeconds + 1;
                var w = Message(Msg.Time);
                w.Write(ServerTime.Time);
                SendToClients(Bytes(w));
            }
        }

        void Handle(NetEvent e)
        {
            if (e.Type == NetEventType.Connected)
            {
                if (IsServer) return;
                _connected = true;
                var hello = Message(Msg.Hello);
                hello.Write(NetworkConfig.ConnectionData.Length);
                hello.Write(NetworkConfig.ConnectionData);
                Send(ServerClientId, hello);
            }
            else if (e.Type == NetEventType.Disconnected)
            {
                if (IsServer) { DropClient(e.Peer); return; }
                // A connection that was made and then lost carries the transport's reason; one
                // never made (nobody listening) leaves DisconnectReason empty.
                if (_connected && string.IsNullOrEmpty(DisconnectReason)) DisconnectReason = $"[Disconnect Event][{e.Reason}]";
                Shutdown(true);
            }
            else
            {
                var r = new BinaryReader(new MemoryStream(e.Data));
                var type = (Msg)r.ReadByte();
                if (IsServer && type != Msg.Hello && !_clients.ContainsKey(e.Peer)) return;
                switch (type)
                {
                    case Msg.Hello: if (!_clients.ContainsKey(e.Peer)) Approve(e.Peer, r.ReadBytes(r.ReadInt32())); break;
                    case Msg.SyncDone:
                        var connected = Message(Msg.Connected);
                        connected.Write(e.Peer);
                        Send(e.Peer, connected);
                        Raise(OnClientConnectedCallback, e.Peer);
                        SceneManager.RaiseSynchronizeComplete(e.Peer);
                        break;
                    case Msg.Reason: DisconnectReason = r.ReadString(); break;
                    case Msg.Approved:
                        LocalClientId = r.ReadUInt64();
                        SetServerTime(r.ReadDouble());
                        AddClient(LocalClientId);
                        break;
                    case Msg.Scene:
                        _awaitScene = r.ReadString();
                        UnityEngine.SceneManagement.SceneManager.LoadScene(_awaitScene, LoadSceneMode.Single);
                        break;
                    case Msg.Spawn: SpawnManager.SpawnRemote(r); break;
                    case Msg.SyncEnd: Send(ServerClientId, Message(Msg.SyncDone)); break;
                    case Msg.Connected: Raise(OnClientConnectedCallback, r.ReadUInt64()); break;
                    case Msg.Despawn:
                        if (SpawnManager.SpawnedObjects.TryGetValue(r.ReadUInt64(), out var gone)) SpawnManager.Despawn(gone, true);
                        break;
                    case Msg.Time: SetServerTime(r.ReadDouble()); break;
                    case Msg.Var: ReceiveVariable(r, e); break;
                    case Msg.Transform: ReceiveTransform(r, e); break;
                    case Msg.Rpc: RpcRouter.Receive(this, r, e.Peer); break;
                }
            }
        }

        /// <summary>
        /// Server: runs approval on a client's payload. A rejected client gets the reason and is
        /// closed; an approved one gets its id, the current scene and every spawned object, and
        /// counts as connected once it reports that it has applied them.
        /// </summary>
        void Approve(ulong clientId, byte[] payload)
        {
            var response = new ConnectionApprovalResponse { Approved = true };
            if (NetworkConfig.ConnectionApproval && ConnectionApprovalCallback != null)
                ConnectionApprovalCallback(new ConnectionApprovalRequest { ClientNetworkId = clientId, Payload = payload }, response);
            if (!response.Approved)
            {
                var reason = Message(Msg.Reason);
                reason.Write(response.Reason ?? string.Empty);
                Send(clientId, reason);
                _link.Disconnect(clientId);
                return;
            }
            AddClient(clientId);
            var approved = Message(Msg.Approved);
            approved.Write(clientId);
            approved.Write(ServerTime.Time);
            Send(clientId, approved);
            var scene = Message(Msg.Scene);
            scene.Write(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Send(clientId, scene);
            foreach (var obj in SpawnManager.SpawnedObjects.Values) Send(clientId, SpawnManager.SpawnMessage(obj));
            Send(clientId, Message(Msg.SyncEnd));
        }

        /// <summary>Server: a client's connection closed. Handlers run first, then its player
        /// object is despawned and destroyed (on every peer) and the client is forgotten.</summary>
        void DropClient(ulong clientId)
        {
            if (!_clients.TryGetValue(clientId, out var client)) return;
            Raise(OnClientDisconnectCallback, clientId);
            if (client.PlayerObject != null && client.PlayerObject.IsSpawned) SpawnManager.Despawn(client.PlayerObject, true);
            _clients.Remove(clientId);
            _clientIds.Remove(clientId);
        }

        void ReceiveVariable(BinaryReader r, NetEvent e)
        {
            if (!SpawnManager.SpawnedObjects.TryGetValue(r.ReadUInt64(), out var obj)) return;
            var variable = obj.Behaviours[r.ReadByte()].NetworkVariableFields[r.ReadByte()];
            // On the server, only an owner-writable variable of the sender's own object is taken.
            if (IsServer && (variable.WritePerm != NetworkVariableWritePermission.Owner || obj.OwnerClientId != e.Peer)) return;
            variable.ReadValue(r, notify: true);
            if (IsServer) SendToClients(e.Data, e.Peer);
        }

        void ReceiveTransform(BinaryReader r, NetEvent e)
        {
            if (!SpawnManager.SpawnedObjects.TryGetValue(r.ReadUInt64(), out var obj)) return;
            if (!(obj.Behaviours[r.ReadByte()] is NetworkTransform nt)) return;
            if (IsServer && (nt.IsServerAuthoritative || obj.OwnerClientId != e.Peer)) return;
            nt.Apply(NetCodec.Read<Vector3>(r), NetCodec.Read<Quaternion>(r));
            if (IsServer) SendToClients(e.Data, e.Peer);
        }

        void SetServerTime(double serverTime) => _clockOffset = serverTime - _clock.Elapsed.TotalSeconds;

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == _awaitScene) _awaitScene = null;
        }

        internal static BinaryWriter Message(Msg type)
        {
            var w = new BinaryWriter(new MemoryStream());
            w.Write((byte)type);
            return w;
        }

        internal static byte[] Bytes(BinaryWriter w) => ((MemoryStream)w.BaseStream).ToArray();

        internal void Send(ulong peer, BinaryWriter w) => Send(peer, Bytes(w));

        internal void Send(ulong peer, byte[] message) => _link?.Send(peer, message);

        /// <summary>Server: to every connected remote client but one.</summary>
        internal void SendToClients(byte[] message, ulong except = ServerClientId)
        {
            if (_link == null || !IsServer || _shuttingDown) return;
            foreach (var id in _clientIds) if (id != ServerClientId && id != except) _link.Send(id, message);
        }

        /// <summary>From the server to every client, from a client to the server.</summary>
        internal void SendToPeers(byte[] message)
        {
            if (IsServer) SendToClients(message);
            else _link?.Send(ServerClientId, message);
        }

        /// <summary>
        /// Despawns and destroys spawned objects, raises OnClientDisconnectCallback for the local
        /// client (handlers still see IsServer/IsClient), then closes the link and clears state.
        /// A host tells its clients why they are being disconnected.
        /// </summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening || _shuttingDown) return;
            var reason = Message(Msg.Reason);
            reason.Write("Disconnected due to host shutting down.");
            SendToClients(Bytes(reason));
            _shuttingDown = true;
            SpawnManager.DespawnAll();
            Raise(OnClientDisconnectCallback, LocalClientId);
            PlayerLoopRunner.FrameStarted -= Poll;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
            _link.Close();
            _link = null;
            _clients.Clear();
            _clientIds.Clear();
            _clock.Reset();
            IsListening = IsServer = IsClient = false;
            LocalClientId = 0;
            _awaitScene = null;
            _shuttingDown = false;
        }

        /// <summary>A throwing handler is logged and does not stop Netcode's own work.</summary>
        static void Raise(Action<ulong> handler, ulong clientId)
        {
            try { handler?.Invoke(clientId); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>Message types on the wire; each message starts with one.</summary>
    internal enum Msg : byte { Hello, Reason, Approved, Scene, Spawn, SyncEnd, SyncDone, Connected, Despawn, Time, Var, Transform, Rpc }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject { get; internal set; }
    }

    public struct NetworkTime
    {
        public double Time { get; }

        internal NetworkTime(double time) { Time = time; }
    }

    public enum SceneEventProgressStatus { Started, ServerOnlyAction }

    public class NetworkSceneManager
    {
        public delegate void OnSynchronizeCompleteDelegateHandler(ulong clientId);

        /// <summary>Raised on the server when a client has loaded the server's scene and objects.</summary>
        public event OnSynchronizeCompleteDelegateHandler OnSynchronizeComplete;

        readonly NetworkManager _manager;

        internal NetworkSceneManager(NetworkManager manager) { _manager = manager; }

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!_manager.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            var w = NetworkManager.Message(Msg.Scene);
            w.Write(sceneName);
            _manager.SendToClients(NetworkManager.Bytes(w));
            return SceneEventProgressStatus.Started;
        }

        internal void RaiseSynchronizeComplete(ulong clientId)
        {
            try { OnSynchronizeComplete?.Invoke(clientId); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
