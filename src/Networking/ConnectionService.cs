/*
 * Starts, joins and leaves a networked session over either direct IP or a relay room code, and
 * reports progress to the menus through a state value and events. Each host or join path resets
 * per-attempt fields, writes an encoded identity payload into the network config and starts
 * Netcode; when hosting, it also loads the game scene over the network. On the server, approval
 * checks that payload and keeps accepted ones by client id. Disconnects and transport failures go
 * to one handler, which uses a leaving flag to tell requested shutdowns from unexpected ones,
 * shuts down, returns to the main menu and raises a failure or lost-connection event. A static
 * relay helper signs in to Unity Services and creates, joins or leaves the session behind a room
 * code.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using LastLie.Art;
using LastLie.Audio;
using LastLie.Core;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Players;
using LastLie.Map;
using LastLie.Utilities;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LastLie.Networking
{
    /// <summary>
    /// Singleton bridge between the menus and Netcode, plus the connection
    /// handshake (approval / version check) and friendly disconnect reasons.
    /// </summary>
    public class ConnectionService : MonoBehaviour
    {
        public static ConnectionService Instance { get; private set; }

        private NetworkManager _nm;
        private UnityTransport _transport;
        private string _lastAddress;
        private string _lastCode;
        /// <summary>
        /// This is set before any shutdown this class starts itself, so the disconnect callback
        /// that follows is swallowed rather than reported as a lost connection; HandleLost clears
        /// it when it consumes it.
        /// </summary>
        private bool _leaving;

        public ConnectionState State { get; private set; } = ConnectionState.Offline;
        public ConnectionMode Mode { get; private set; }
        public string JoinInfo { get; private set; }      // "ip:port" or a room code, for the lobby UI
        public string PlayerKey { get; private set; }     // stable per-install id for rejoin
        public bool WasHost { get; private set; }
        public string NameOverride { get; set; }          // multi-client dev testing only
        const string PrefsLook = "lastlie.look";
        /// <summary>
        /// When this is set, LocalLook reads and writes only this value and never touches saved
        /// prefs.
        /// </summary>
        Appearance? _lookOverride;
        public string PlayerName
        {
            // A non-empty NameOverride wins; otherwise the saved name is used, or empty if none is
            // saved. The setter sanitises the name before saving and leaves NameOverride alone.
            get => string.IsNullOrEmpty(NameOverride) ? PlayerPrefs.GetString(GameConstants.PrefsPlayerName, "") : NameOverride;
            set
            {
                PlayerPrefs.SetString(GameConstants.PrefsPlayerName, TextUtil.SanitizeName(value));
                PlayerPrefs.Save();
            }
        }

        /// <summary>The player's saved identity look. Lazily random, then stable.</summary>
        public Appearance LocalLook
        {
            get
            {
                if (_lookOverride.HasValue) return _lookOverride.Value;   // session uniqueness (-qa)
                var s = PlayerPrefs.GetString(PrefsLook, "");
                if (string.IsNullOrEmpty(s))
                {
                    // The first read with nothing saved generates a random look and stores it, so
                    // later reads return the same one.
                    s = Appearance.Random(new System.Random()).Encode();
                    PlayerPrefs.SetString(PrefsLook, s);
                }
                return Appearance.Decode(s);
            }
            set
            {
                if (_lookOverride.HasValue) { _lookOverride = value; return; }
                PlayerPrefs.SetString(PrefsLook, value.Sanitized().Encode());
                PlayerPrefs.Save();
            }
        }
        /// <summary>Per-instance look for multi-client testing: -playerkey pins the key, but
        /// the saved appearance must not also pin, or every client claims the same character.</summary>
        public void UseSessionLook(Appearance look) => _lookOverride = look;

        public event Action<ConnectionState> StateChanged;
        public event Action<string> ConnectionLost;
        public event Action<string> ConnectFailed;
        /// <summary>DisconnectReason is not replicated; the server sends its kick reason over
        /// a message just before closing, and this field carries it into the disconnect dialog.</summary>
        public string PendingDisconnectReason { get; set; }

        /// <summary>
        /// A host cannot reconnect; a client can once a join attempt has recorded a direct address
        /// or relay code.
        /// </summary>
        public bool CanReconnect => !WasHost && (_lastCode != null || _lastAddress != null);

        public void Initialize(NetworkManager nm)
        {
            Instance = this;
            _nm = nm;
            _transport = nm.GetComponent<UnityTransport>();
            // Fast, bounded connect: a dead address (wrong IP, host down) must fail in
            // seconds, not minutes, and the client must not retry the dead connection.
            _transport.ConnectTimeoutMS = 1000;
            _transport.MaxConnectAttempts = 1;
            // An established connection is dropped after 10 seconds with no traffic from the other
            // side.
            _transport.DisconnectTimeoutMS = 10000;
            // The hooks are registered here, so Initialize must run before any host, join or leave
            // call, all of which use _nm.
            nm.ConnectionApprovalCallback = Approve;
            nm.OnClientConnectedCallback += OnClientConnected;
            nm.OnClientDisconnectCallback += OnClientDisconnected;
            nm.OnTransportFailure += OnTransportFailure;

            // The key comes from the -playerkey argument first, then from the saved key, and
            // otherwise is a new 32-hex-digit GUID that is saved; a command-line key is never
            // written to prefs.
            PlayerKey = CommandLineArgs.Get("-playerkey");
            if (string.IsNullOrEmpty(PlayerKey))
            {
                PlayerKey = PlayerPrefs.GetString(GameConstants.PrefsPlayerKey, "");
                if (string.IsNullOrEmpty(PlayerKey))
                {
                    PlayerKey = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(GameConstants.PrefsPlayerKey, PlayerKey);
                    PlayerPrefs.Save();
                }
            }
        }

        /// <summary>
        /// A blank or whitespace name falls back to "Player" before sanitising; Approve compares
        /// the version field against the host's.
        /// </summary>
        ConnectionPayload BuildPayload() => new()
        {
            name = TextUtil.SanitizeName(string.IsNullOrWhiteSpace(PlayerName) ? "Player" : PlayerName),
            playerKey = PlayerKey,
            version = Application.version,
            look = LocalLook.Encode(),
        };

        // ------------------------------------------------------------------
        // Direct IP
        // ------------------------------------------------------------------

        public bool HostDirect(ushort port)
        {
            // Returns false without changing anything if a session is already running.
            if (_nm.IsListening) return false;
            BeginAttempt(ConnectionMode.Direct, host: true);
            // The host's own client connects over loopback, and the server listens on all
            // interfaces at the given port.
            _transport.SetConnectionData("127.0.0.1", port, "0.0.0.0");
            _nm.NetworkConfig.ConnectionData = BuildPayload().Encode();
            if (!_nm.StartHost())
            {
                Fail($"Could not start a room on port {port}. Is another copy already hosting?");
                return false;
            }
            JoinInfo = $"{GetLocalIPv4()}:{port}";
            QaLog.Info("NET", "Hosting direct on " + JoinInfo);
            SetState(ConnectionState.Hosting);
            LoadGameScene();
            return true;
        }

        ushort _lastPort = GameConstants.DefaultPort;

        public void JoinDirect(string address, ushort port)
        {
            if (_nm.IsListening) return;
            BeginAttempt(ConnectionMode.Direct, host: false);
            // A blank address means this machine. The trimmed text is kept for Reconnect and
            // display, and only the resolved IPv4 goes to the transport; clearing the code below
            // makes Reconnect take the direct path.
            _lastAddress = string.IsNullOrWhiteSpace(address) ? "127.0.0.1" : address.Trim();
            _lastPort = port;
            _lastCode = null;

            var ip = ResolveIPv4(_lastAddress);
            if (ip == null)
            {
                Fail($"Couldn't find the host \"{_lastAddress}\". Check the address.");
                return;
            }
            _transport.SetConnectionData(ip, port);
            _nm.NetworkConfig.ConnectionData = BuildPayload().Encode();
            JoinInfo = $"{_lastAddress}:{port}";
            SetState(ConnectionState.Connecting);
            // A true result only means the attempt began; success arrives through
            // OnClientConnected, and failure through OnClientDisconnected.
            if (!_nm.StartClient())
                Fail("Could not start the network client.");
        }

        // ------------------------------------------------------------------
        // Online (Relay)
        // ------------------------------------------------------------------

        public async void HostRelay()
        {
            if (_nm.IsListening) return;
            BeginAttempt(ConnectionMode.Relay, host: true);
            SetState(ConnectionState.Connecting);
            // The payload must be in the config before the relay session starts networking,
            // because approval reads it from there.
            _nm.NetworkConfig.ConnectionData = BuildPayload().Encode();

            try
            {
                // This method never calls StartHost itself, so the IsHost check below is how it
                // confirms that creating the relay session also started the host.
                JoinInfo = await RelayService.HostAsync(GameDatabase.Config.maxPlayers);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Fail("Online hosting failed. Check your internet connection and the Unity Services setup (SETUP.md).\n" + e.Message);
                return;
            }
            if (!_nm.IsHost) { Fail("Online session was created but the host did not start."); return; }

            QaLog.Info("NET", "Hosting relay, code " + JoinInfo);
            SetState(ConnectionState.Hosting);
            LoadGameScene();
        }

        public async void JoinRelay(string code)
        {
            if (_nm.IsListening || string.IsNullOrWhiteSpace(code)) return;
            BeginAttempt(ConnectionMode.Relay, host: false);
            // Codes are trimmed and uppercased so typed codes match; the normalised code is kept
            // for Reconnect and shown in the lobby.
            _lastCode = code.Trim().ToUpperInvariant();
            _lastAddress = null;
            JoinInfo = _lastCode;
            SetState(ConnectionState.Connecting);
            _nm.NetworkConfig.ConnectionData = BuildPayload().Encode();

            try
            {
                await RelayService.JoinAsync(_lastCode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Fail("Could not join that room code.\n" + e.Message);
            }
            // On success the transport connects and the normal client path runs.
        }

        /// <summary>
        /// A relay code takes priority over a direct address, and each join clears the other
        /// anyway; if neither was recorded, this does nothing.
        /// </summary>
        public void Reconnect()
        {
            if (_lastCode != null) JoinRelay(_lastCode);
            else if (_lastAddress != null) JoinDirect(_lastAddress, _lastPort);
        }

        // ------------------------------------------------------------------
        // Leaving / dropping
        // ------------------------------------------------------------------

        /// <summary>
        /// The host's "End game" button: kick everyone, then end hosting. The RPC is
        /// delayed so it reaches clients before shutdown; a client may already have
        /// been dropped by the transport, which is harmless.
        /// </summary>
        public void Leave()
        {
            // A listening server first warns clients and shuts down after a short delay; a client,
            // or a server that is not listening, shuts down at once.
            if (_nm.IsServer && _nm.IsListening)
            {
                StartCoroutine(HostLeaveRoutine());
            }
            else
            {
                _leaving = true;
                Shutdown();
                ReturnToMenu();
            }
        }

        /// <summary>Dev tool (-qa): client silently drops the session, as if the cable was pulled.</summary>
        public void SimulateDrop()
        {
            if (_nm.IsServer) return;
            _leaving = true;
            Shutdown();
            ReturnToMenu();
        }

        IEnumerator HostLeaveRoutine()
        {
            _leaving = true;
            GameSession.Instance?.NotifyHostClosing();
            // Give the closing RPC time to go out before shutting down.
            yield return new WaitForSecondsRealtime(0.25f);
            Shutdown();
            ReturnToMenu();
        }

        /// <summary>
        /// Resets per-attempt state. Clearing _leaving means failures in this new attempt are
        /// reported rather than swallowed, and approvals from an earlier session are dropped.
        /// </summary>
        void BeginAttempt(ConnectionMode mode, bool host)
        {
            Mode = mode;
            WasHost = host;
            _leaving = false;
            PendingDisconnectReason = null;
            _approved.Clear();
        }

        void Shutdown()
        {
            if (Mode == ConnectionMode.Relay)
                RelayService.LeaveAsync();
            if (_nm != null && _nm.IsListening)
                _nm.Shutdown();
            _approved.Clear();
            SetState(ConnectionState.Offline);
        }

        /// <summary>
        /// Sets _leaving before shutting down so the disconnect callback this triggers is not
        /// reported a second time; ConnectFailed is raised last, after the menu load has been
        /// requested.
        /// </summary>
        void Fail(string reason)
        {
            QaLog.Warn("NET", "Connect failed: " + reason);
            _leaving = true;
            Shutdown();
            ReturnToMenu();
            ConnectFailed?.Invoke(reason);
        }

        void LoadGameScene()
        {
            // Host drives the scene load over the network; every client follows.
            _nm.SceneManager.LoadScene(GameConstants.GameScene, LoadSceneMode.Single);
        }

        static void ReturnToMenu()
        {
            // Skips the load when already on the menu, so failures raised from the menu do not
            // reload it.
            if (SceneManager.GetActiveScene().name != GameConstants.MainMenuScene)
                SceneManager.LoadScene(GameConstants.MainMenuScene);
        }

        void SetState(ConnectionState s)
        {
            if (State == s) return;
            State = s;
            StateChanged?.Invoke(s);
        }

        // ------------------------------------------------------------------
        // Connection approval (server side)
        // ------------------------------------------------------------------

        readonly System.Collections.Generic.Dictionary<ulong, ConnectionPayload> _approved = new();

        /// <summary>
        /// Extra accept rule. Returns null to approve.
        /// </summary>
        public Func<ConnectionPayload, string> ApprovalFilter;

        void Approve(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
        {
            response.CreatePlayerObject = false;   // we parent players under the session
            // The request is answered synchronously: with Pending false, the decision set below is
            // final when this returns.
            response.Pending = false;

            string reject = null;
            var p = ConnectionPayload.Decode(request.Payload);
            // The host's own connection skips the capacity and filter checks, but it still goes
            // through decoding and the version check.
            bool isHost = request.ClientNetworkId == NetworkManager.ServerClientId;

            // The checks run in order and the first failure sets the reason; for example, with
            // maxPlayers 8 and 8 ids already connected, the next non-host client is refused as
            // full.
            if (p == null)
                reject = "Invalid connection data.";
            else if (p.version != Application.version)
                reject = $"Version mismatch. Host runs {Application.version}, you run {p.version}.";
            else if (!isHost && _nm.ConnectedClientsIds.Count >= GameDatabase.Config.maxPlayers)
                reject = "The room is full.";
            else if (!isHost && ApprovalFilter != null)
                reject = ApprovalFilter(p);

            response.Approved = reject == null;
            response.Reason = reject ?? string.Empty;
            // Only approved payloads are stored, keyed by client id, so GetPayload returns null
            // for rejected or unknown ids.
            if (response.Approved)
                _approved[request.ClientNetworkId] = p;
            QaLog.Info("NET", response.Approved
                ? $"Approved client {request.ClientNetworkId} ({p.name})"
                : $"Rejected client {request.ClientNetworkId}: {reject}");
        }

        public ConnectionPayload GetPayload(ulong clientId)
            => _approved.TryGetValue(clientId, out var p) ? p : null;

        // ------------------------------------------------------------------
        // Transport events
        // ------------------------------------------------------------------

        void OnClientConnected(ulong clientId)
        {
            // Only the local client's own connection moves State to Connected; on the server this
            // callback changes nothing.
            if (!_nm.IsServer && clientId == _nm.LocalClientId)
            {
                QaLog.Info("NET", $"Connected as client {clientId}");
                SetState(ConnectionState.Connected);
            }
        }

        void OnClientDisconnected(ulong clientId)
        {
            if (_nm.IsServer)
            {
                if (clientId != NetworkManager.ServerClientId)
                    _approved.Remove(clientId);
                return;
            }

            // Our own client shut down: figure out why and tell the player.
            bool duringConnect = State == ConnectionState.Connecting;
            // Reason priority: Netcode's disconnect reason, then a reason the server sent by
            // message, then a generic text chosen by whether the connection had been established.
            var raw = !string.IsNullOrEmpty(_nm.DisconnectReason) ? _nm.DisconnectReason
                    : !string.IsNullOrEmpty(PendingDisconnectReason) ? PendingDisconnectReason
                    : duringConnect ? "Could not reach the room. Check the address/code and that the host is online."
                    : "Lost connection to the host.";
            HandleLost(FriendlyReason(raw), duringConnect);
        }

        /// <summary>
        /// Maps raw transport or server text to player-facing messages by substring; anything
        /// unrecognised is shown as it is.
        /// </summary>
        static string FriendlyReason(string reason)
        {
            if (reason.Contains("host shutting down"))
                return "The host closed the room.";
            if (reason.Contains("[Disconnect Event]") || reason.Contains("ClosedByRemote") || reason.Contains("Timeout"))
                return "Lost connection to the host.";
            return reason;
        }

        void OnTransportFailure()
        {
            // Treated as a connect failure if it happens while still connecting, and as a lost
            // connection otherwise.
            HandleLost("Network transport failure.", State == ConnectionState.Connecting);
        }

        void HandleLost(string reason, bool duringConnect)
        {
            // The flag is consumed here, so only the first callback after a requested shutdown is
            // swallowed; it is set again below so callbacks raised by this shutdown are swallowed
            // too.
            if (_leaving) { _leaving = false; return; }   // we asked for this
            QaLog.Warn("NET", "Disconnected: " + reason);
            _leaving = true;
            Shutdown();
            ReturnToMenu();
            // Failures before the connection completed go to ConnectFailed, and drops after it go
            // to ConnectionLost.
            if (duringConnect) ConnectFailed?.Invoke(reason);
            else ConnectionLost?.Invoke(reason);
        }

        // ------------------------------------------------------------------
        // Addresses
        // ------------------------------------------------------------------

        /// <summary>Accepts a literal IPv4, "localhost", or a DNS name ("myhost.local").</summary>
        public static string ResolveIPv4(string address)
        {
            // A literal IPv4 is returned unchanged; anything else, including an IPv6 literal, goes
            // to DNS, and the first IPv4 result is used.
            if (System.Net.IPAddress.TryParse(address, out var literal)
                && literal.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                return address;

            try
            {
                foreach (var candidate in System.Net.Dns.GetHostAddresses(address))
                    if (candidate.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return candidate.ToString();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Net] DNS lookup failed for {address}: {e.Message}");
            }
            // Null means no IPv4 was found or the lookup threw; JoinDirect treats that as an
            // unknown host.
            return null;
        }

        static System.Collections.Generic.List<string> _ipCache;
        static float _ipCacheTime = -100f;

        public static string GetLocalIPv4()
        {
            var all = GetLocalIPv4s();
            return all.Count > 0 ? all[0] : "127.0.0.1";
        }

        /// <summary>Non-loopback IPv4 addresses, cached for 10 seconds.</summary>
        public static System.Collections.Generic.List<string> GetLocalIPv4s()
        {
            // The list is reused for 10 realtime seconds, and callers share the same list
            // instance; the -100 start time forces a scan on the first call.
            if (_ipCache != null && Time.realtimeSinceStartup - _ipCacheTime < 10f)
                return _ipCache;

            _ipCacheTime = Time.realtimeSinceStartup;
            var scored = new System.Collections.Generic.List<(string ip, int score)>();
            try
            {
                foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                    if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;

                    bool hasGateway = nic.GetIPProperties().GatewayAddresses.Count > 0;
                    foreach (var addr in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                        var ip = addr.Address.ToString();
                        if (ip.StartsWith("169.254") || ip.StartsWith("127.")) continue;  // link-local / loopback

                        // Prefer RFC1918 private ranges.
                        var b = addr.Address.GetAddressBytes();
                        bool isPrivate = (b[0] == 192 && b[1] == 168) || b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31);

                        scored.Add((ip, (isPrivate ? 0 : 2) + (hasGateway ? 0 : 1)));
                    }
                }
            }
            catch (Exception) { }

            // If enumeration threw, whatever was scored so far, possibly nothing, is sorted and
            // cached like a normal result; List.Sort is not stable, so equal scores keep no set
            // order.
            scored.Sort((x, y) => x.score.CompareTo(y.score));
            _ipCache = scored.ConvertAll(static t => t.ip);
            return _ipCache;
        }
    }

    // ----------------------------------------------------------------------
    // Relay: allocations and room codes (Unity Services)
    // ----------------------------------------------------------------------

    public static class RelayService
    {
        /// <summary>
        /// There is one relay session at a time, shared by host, join and leave; SessionCode is
        /// null when there is none.
        /// </summary>
        static Unity.Services.Multiplayer.ISession _session;
        public static string SessionCode => _session?.Code;

        static async Task EnsureSignedInAsync()
        {
            if (Unity.Services.Core.UnityServices.State != Unity.Services.Core.ServicesInitializationState.Initialized)
            {
                // Distinct profile per process so multiple dev instances
                // (Editor + one standalone build) don't share an account.
                var options = new Unity.Services.Core.InitializationOptions();
                // The profile name is "p" plus at most five digits derived from the data path and
                // process id, so separate processes usually get separate anonymous accounts.
                options.SetProfile("p" + Math.Abs((Application.dataPath + System.Diagnostics.Process.GetCurrentProcess().Id).GetHashCode() % 100000));
                await Unity.Services.Core.UnityServices.InitializeAsync(options);
            }
            // Sign-in is anonymous and is skipped when already signed in, so repeat hosts or joins
            // reuse the same account.
            if (!Unity.Services.Authentication.AuthenticationService.Instance.IsSignedIn)
                await Unity.Services.Authentication.AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        public static async Task<string> HostAsync(int maxPlayers)
        {
            await EnsureSignedInAsync();
            var options = new Unity.Services.Multiplayer.SessionOptions { MaxPlayers = maxPlayers, IsPrivate = true }
                .WithRelayNetwork();
            _session = await Unity.Services.Multiplayer.MultiplayerService.Instance.CreateSessionAsync(options);
            return _session.Code;
        }

        public static async Task JoinAsync(string code)
        {
            await EnsureSignedInAsync();
            _session = await Unity.Services.Multiplayer.MultiplayerService.Instance
                .JoinSessionByCodeAsync(code.Trim().ToUpperInvariant());
        }

        public static async Task LeaveAsync()
        {
            // The field is cleared before awaiting, so a host or join started meanwhile can set a
            // new session without this leave clearing it; leave errors are logged, not thrown.
            var s = _session;
            _session = null;
            if (s == null) return;
            try { await s.LeaveAsync(); }
            catch (Exception e) { Debug.LogWarning("[Relay] Leave failed: " + e.Message); }
        }
    }
}
