using LastLie.Audio;
using LastLie.Data;
using LastLie.Networking;
using LastLie.QA;
using LastLie.UI;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace LastLie.Core
{
    /// <summary>
    /// Bootstrapped before the first scene. Keeps the network manager and
    /// shared services alive while Menu → Lobby → Game load and unload.
    /// </summary>
    public static class AppBootstrap
    {
        public static GameObject Root { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Boot()
        {
            // Guards against running twice if Boot is invoked again in the same play session.
            if (Root != null)
            {
                return;
            }

            // Keeps networking ticking while the window is unfocused, which a host or several
            // local test clients rely on.
            Application.runInBackground = true;
            // Headless test clients don't need to render at display refresh.
            if (Application.isBatchMode)
            {
                Application.targetFrameRate = 30;
            }

            var db = GameDatabase.Instance;
            if (db == null)
            {
                Debug.LogError("GameDatabase missing from Resources. Run 'Last Lie > Generate Project' in the editor.");
                // Leaves no [App] root or network manager behind, so the game cannot go online.
                return;
            }

            Root = new GameObject("[App]");
            // Inactive while components are added, so their Awake calls wait until everything is
            // configured.
            Root.SetActive(false); // configure before Awake fires on components
            Object.DontDestroyOnLoad(Root);

            // Transport registers itself with the NetworkManager in Awake, so it
            // must exist before the manager.
            var transport = Root.AddComponent<UnityTransport>();
            var nm = Root.AddComponent<NetworkManager>();
            // Replaces the manager's config wholesale, so the transport and prefab list must be
            // set on this new instance.
            nm.NetworkConfig = new NetworkConfig
            {
                NetworkTransport = transport,
                ConnectionApproval = true,
                EnableSceneManagement = true,
                TickRate = 30,
                ClientConnectionBufferTimeout = 15,
            };
            // Both prefabs must be registered on every peer before connecting, or the spawns fail
            // on clients.
            nm.NetworkConfig.Prefabs.Add(new NetworkPrefab { Prefab = db.playerPrefab });
            nm.NetworkConfig.Prefabs.Add(new NetworkPrefab { Prefab = db.sessionPrefab });

            var settings = Root.AddComponent<SettingsService>();
            Root.AddComponent<AudioManager>();
            var conn = Root.AddComponent<ConnectionService>();
            Root.AddComponent<UIManager>();

            Root.AddComponent<QaDirector>();
            Root.AddComponent<PerfMonitor>();

            // Activation runs each component's Awake, including SettingsService loading its data,
            // before Initialize and Apply use them.
            Root.SetActive(true);
            conn.Initialize(nm);
            settings.Apply();
        }
    }
}
