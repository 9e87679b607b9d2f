// Stand-in for Unity Netcode's NetworkManager (+ NetworkClient, NetworkTime, NetworkSceneManager):
// host/client start and shutdown, connection approval, connected clients, server clock and
// server-driven scene loads. Peers are reached only through the transport's INetLink.
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        public NetworkTime ServerTime => new NetworkTime(IsListening ? _clock.Elapsed.TotalSeconds : 0);

        internal NetworkSpawnManager SpawnManager { get; private set; }

        readonly Dictionary<ulong, NetworkClient> _clients = new Dictionary<ulong, NetworkClient>();
        readonly List<ulong> _clientIds = new List<ulong>();
        readonly Stopwatch _clock = new Stopwatch();
        INetLink _link;
        bool _shuttingDown;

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
            PlayerLoopRunner.FrameStarted += Poll;
            return true;
        }

        void AddClient(ulong clientId)
        {
            _clients[clientId] = new NetworkClient { ClientId = clientId };
            _clientIds.Add(clientId);
        }

        /// <summary>Per frame: handles what arrived on the link.</summary>
        void Poll()
        {
            while (_link != null && _link.TryReceive(out var e))
            {
                // A client that loses (or never reaches) the server shuts down; Shutdown raises
                // OnClientDisconnectCallback for the local client with DisconnectReason set.
                if (e.Type == NetEventType.Disconnected && !IsServer && e.Peer == ServerClientId)
                {
                    if (string.IsNullOrEmpty(DisconnectReason)) DisconnectReason = $"[Disconnect Event][{e.Reason}]";
                    Shutdown(true);
                }
            }
        }

        /// <summary>
        /// Despawns and destroys spawned objects, raises OnClientDisconnectCallback for the local
        /// client (handlers still see IsServer/IsClient), then closes the link and clears state.
        /// </summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening || _shuttingDown) return;
            _shuttingDown = true;
            SpawnManager.DespawnAll();
            Raise(OnClientDisconnectCallback, LocalClientId);
            PlayerLoopRunner.FrameStarted -= Poll;
            _link.Close();
            _link = null;
            _clients.Clear();
            _clientIds.Clear();
            _clock.Reset();
            IsListening = IsServer = IsClient = false;
            LocalClientId = 0;
            _shuttingDown = false;
        }

        /// <summary>A throwing handler is logged and does not stop Netcode's own work.</summary>
        static void Raise(Action<ulong> handler, ulong clientId)
        {
            try { handler?.Invoke(clientId); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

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

        /// <summary>Raised on the server when a client has loaded the server's scene.</summary>
        public event OnSynchronizeCompleteDelegateHandler OnSynchronizeComplete;

        readonly NetworkManager _manager;

        internal NetworkSceneManager(NetworkManager manager) { _manager = manager; }

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!_manager.IsServer) return SceneEventProgressStatus.ServerOnlyAction;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }
    }
}
