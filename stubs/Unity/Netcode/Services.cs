// Stand-in for Unity Gaming Services (Core, Authentication, Multiplayer sessions with a relay
// network), for peers on one machine: sign-in always succeeds anonymously; creating a session
// starts the NetworkManager as host on a free loopback port and publishes code -> port in a file
// under the temp folder; joining by code reads that file and starts the client on the port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Core;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public sealed class InitializationOptions { }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync(InitializationOptions options = null)
        {
            // The state goes straight to Initialized and no service is contacted, unlike Unity
            // Gaming Services, which passes through Initializing and can throw.
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Authentication
{
    public class SignInOptions { }

    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        Task SignInAnonymouslyAsync(SignInOptions options = null);
    }

    public static class AuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new AnonymousSignIn();

        sealed class AnonymousSignIn : IAuthenticationService
        {
            public bool IsSignedIn { get; private set; }

            public Task SignInAnonymouslyAsync(SignInOptions options = null)
            {
                // Sign-in always succeeds at once and gives no player id or token, unlike the real
                // service, which contacts the authentication server and can fail.
                IsSignedIn = true;
                return Task.CompletedTask;
            }
        }
    }

    public static class AuthenticationExtensions
    {
        /// <summary>Profiles keep accounts apart; anonymous local sign-in has none to keep.</summary>
        public static InitializationOptions SetProfile(this InitializationOptions options, string profile) => options;
    }
}

namespace Unity.Services.Multiplayer
{
    public interface ISession
    {
        string Code { get; }
        Task LeaveAsync();
    }

    public interface IMultiplayerService
    {
        Task<ISession> CreateSessionAsync(SessionOptions sessionOptions);
        Task<ISession> JoinSessionByCodeAsync(string sessionCode, JoinSessionOptions sessionOptions = null);
    }

    public class SessionOptions
    {
        /// <summary>
        /// MaxPlayers is kept but never checked in this stub, so a full session still takes
        /// joiners, unlike the real service.
        /// </summary>
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        internal bool HasNetwork;
    }

    public class JoinSessionOptions { }

    public static class SessionOptionsExtensions
    {
        /// <summary>
        /// The region is ignored and no relay allocation is made; the host listens on a loopback
        /// port instead.
        /// </summary>
        public static SessionOptions WithRelayNetwork(this SessionOptions options, string region = null)
        {
            options.HasNetwork = true;
            return options;
        }
    }

    public static class MultiplayerService
    {
        public static IMultiplayerService Instance { get; } = new LocalSessions();

        sealed class LocalSessions : IMultiplayerService
        {
            const string CodeChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            static readonly string Folder = Path.Combine(Path.GetTempPath(), "lastlie-sessions");

            public Task<ISession> CreateSessionAsync(SessionOptions sessionOptions)
            {
                var chars = new char[6];
                string code;
                do
                {
                    for (int i = 0; i < chars.Length; i++) chars[i] = CodeChars[RandomNumberGenerator.GetInt32(CodeChars.Length)];
                    code = new string(chars);
                }
                while (File.Exists(Path.Combine(Folder, code)));

                string published = null;
                // A session made without WithRelayNetwork publishes no file, so no peer can join
                // it by code here, unlike the real service, where such a session can still be
                // joined.
                if (sessionOptions.HasNetwork)
                {
                    var nm = NetworkManager.Singleton;
                    ushort port = FreeLoopbackPort();
                    ((UnityTransport)nm.NetworkConfig.NetworkTransport).SetConnectionData("127.0.0.1", port);
                    if (!nm.StartHost()) return Task.FromException<ISession>(new Exception("The session's network could not start."));
                    Directory.CreateDirectory(Folder);
                    published = Path.Combine(Folder, code);
                    File.WriteAllText(published, port.ToString());
                    // The service forgets a session whose host is gone, even one that never left.
                    string file = published;
                    AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(file);
                }
                return Task.FromResult<ISession>(new Session(code, published));
            }

            public Task<ISession> JoinSessionByCodeAsync(string sessionCode, JoinSessionOptions sessionOptions = null)
            {
                var code = (sessionCode ?? string.Empty).Trim().ToUpperInvariant();
                var file = Path.Combine(Folder, code);
                if (code.Length != 6 || !code.All(c => CodeChars.IndexOf(c) >= 0) || !File.Exists(file)
                    || !ushort.TryParse(File.ReadAllText(file), out var port))
                    return Task.FromException<ISession>(new Exception($"Session not found: no session has the code \"{code}\"."));

                var nm = NetworkManager.Singleton;
                ((UnityTransport)nm.NetworkConfig.NetworkTransport).SetConnectionData("127.0.0.1", port);
                if (!nm.StartClient()) return Task.FromException<ISession>(new Exception("The session's network could not start."));
                return Task.FromResult<ISession>(new Session(code, null));
            }

            static ushort FreeLoopbackPort()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                return port;
            }
        }

        /// <summary>A joined or hosted session; leaving a hosted one withdraws its code.</summary>
        sealed class Session : ISession
        {
            readonly string _publishedFile;

            public Session(string code, string publishedFile)
            {
                Code = code;
                _publishedFile = publishedFile;
            }

            public string Code { get; }

            public Task LeaveAsync()
            {
                if (_publishedFile != null) File.Delete(_publishedFile);
                return Task.CompletedTask;
            }
        }
    }
}
