/*
 * Runs only for automated launches. At start it reads command-line switches to set a quit timer,
 * the player name and look, then hosts or joins over relay or a direct connection, retrying joins
 * while the host may not be listening yet. After that it keeps attaching a BotBrain to the local
 * player and can take screenshots per phase. Through the static instance, bots can ask it to quit
 * or reconnect. Update quits once the earliest requested time has passed.
 */
using System.Collections;
using System.IO;
using LastLie.Core;
using LastLie.Gameplay;
using LastLie.Networking;
using LastLie.Players;
using LastLie.UI;
using LastLie.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LastLie.QA
{
    /// <summary>Boot-time automation for test instances: host or join, control the player, or play through.</summary>
    public class QaDirector : MonoBehaviour
    {
        static QaDirector _instance;
        /// <summary>
        /// No quit is pending until QuitSoon sets a time.
        /// </summary>
        float _quitAt = float.MaxValue;

        void Awake()
        {
            // Gives the static QuitSoon and ReconnectAfter an instance to run their work on.
            _instance = this;
        }

        IEnumerator Start()
        {
            if (!CommandLineArgs.Automated) yield break;
            QaLog.Info("QA", "Instance start: " + string.Join(" ", System.Environment.GetCommandLineArgs()));
            int quitAfter = CommandLineArgs.GetInt("-quitafter", 0);
            if (quitAfter > 0) QuitSoon(quitAfter);

            ConnectionService conn = ConnectionService.Instance;
            string name = CommandLineArgs.Get("-name", null);
            if (!string.IsNullOrEmpty(name)) conn.NameOverride = name;
            // Each instance gets its own look so the shots show people, not default masks.
            conn.UseSessionLook(Art.Appearance.Random(new System.Random((name ?? "x").GetHashCode())));
            yield return new WaitForSecondsRealtime(0.5f);
            ushort port = (ushort)CommandLineArgs.GetInt("-port", GameConstants.DefaultPort);
            // Relay switches are checked before direct host and join, so they win when several are
            // given.
            if (CommandLineArgs.Has("-hostrelay"))
            {
                conn.HostRelay();
            }
            else if (CommandLineArgs.Has("-joinrelay"))
            {
                string code = CommandLineArgs.Get("-joinrelay", null);
                // A joining client quits two seconds after losing its connection, except while
                // BotBrain is expecting a planned drop.
                conn.ConnectionLost += _ => { if (!BotBrain.ExpectingDrop) QuitSoon(2); };
                yield return JoinWithRetry(() => conn.JoinRelay(code));
            }
            else if (CommandLineArgs.IsHost)
            {
                conn.HostDirect(port);
            }
            else if (CommandLineArgs.IsJoin)
            {
                string address = CommandLineArgs.Get("-join", "127.0.0.1");
                conn.ConnectionLost += _ => { if (!BotBrain.ExpectingDrop) QuitSoon(2); };
                yield return JoinWithRetry(() => conn.JoinDirect(address, port));
            }

            // Bot and screenshot coroutines start after a join attempt finishes, or right away
            // when hosting.
            if (CommandLineArgs.IsBot) StartCoroutine(AttachBot());

            if (CommandLineArgs.Has("-shots"))
                StartCoroutine(Screenshots(CommandLineArgs.Get("-shots", "Screenshots")));
        }

        // The server may not be listening yet when instances start together, so retry a few times.
        static IEnumerator JoinWithRetry(System.Action join)
        {
            ConnectionService conn = ConnectionService.Instance;
            // Makes up to 20 attempts. Each waits up to 15 real seconds while the state stays
            // Connecting, then pauses 2 seconds, so a join that keeps failing gives up after about
            // 340 seconds.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                join();
                float t = 0;
                while (conn.State == ConnectionState.Connecting && t < 15f)
                {
                    t += Time.unscaledDeltaTime;
                    yield return null;
                }
                if (conn.State == ConnectionState.Connected) yield break;
                QaLog.Warn("QA", $"Join attempt {attempt + 1} failed, retrying");
                yield return new WaitForSecondsRealtime(2f);
            }
        }

        /// <summary>Called by a bot that just dropped its connection on purpose.</summary>
        public static void ReconnectAfter(float seconds)
        {
            // Ignored when no director exists.
            if (_instance != null) _instance.StartCoroutine(_instance.ReconnectRoutine(seconds));
        }

        IEnumerator ReconnectRoutine(float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            QaLog.Info("QA", "Reconnecting after simulated drop");
            // Reconnecting goes through the same retry loop as the first join.
            yield return JoinWithRetry(() => ConnectionService.Instance.Reconnect());
        }
        IEnumerator AttachBot()
        {
            // The local PlayerController exists only after it has been spawned.
            while (true)
            {
                PlayerController pc = PlayerController.Local;
                if (pc != null && pc.GetComponent<BotBrain>() == null)
                {
                    pc.gameObject.AddComponent<BotBrain>();
                    QaLog.Info("QA", "Bot attached to local player");
                }
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }

        /// <summary>Grab a screenshot when the game moves to a new phase.</summary>
        IEnumerator Screenshots(string folder)
        {
            Directory.CreateDirectory(folder);
            int n = 0;
            string last = null;
            float nextGameplayShot = 0;
            while (true)
            {
                yield return new WaitForSecondsRealtime(0.5f);
                GameSession s = GameSession.Instance;
                // Outside a session, the scene name labels the shot.
                string state = s != null ? s.Match.Current.ToString() : SceneManager.GetActiveScene().name;
                // Gameplay covers tasks, vitals and chatter, so take periodic shots in it too.
                bool periodic = state == "Gameplay" && Time.realtimeSinceStartup > nextGameplayShot;
                // Shoots only on a state change, or every 6 seconds while in Gameplay.
                if (state == last && !periodic) continue;
                // A new state waits another 1.2 seconds before its shot.
                if (state != last) yield return new WaitForSecondsRealtime(1.2f);
                last = state;
                nextGameplayShot = Time.realtimeSinceStartup + 6f;
                // Files are numbered in order, as in 00_Lobby.png, then 01_Gameplay.png.
                string path = Path.Combine(folder, $"{n++:00}_{state}.png");
                ScreenCapture.CaptureScreenshot(path);
                QaLog.Info("QA", "Screenshot " + path);
            }
        }

        /// <summary>Quit after the given number of seconds.</summary>
        public static void QuitSoon(float seconds)
        {
            if (_instance == null) return;
            // The earliest requested time wins, so a later request never delays a pending quit.
            _instance._quitAt = Mathf.Min(_instance._quitAt, Time.realtimeSinceStartup + seconds);
        }

        void Update()
        {
            if (Time.realtimeSinceStartup < _quitAt) return;
            // Reset so Application.Quit is called only once.
            _quitAt = float.MaxValue;
            QaLog.Info("QA", "Instance quitting");
            Application.Quit();
        }
    }
}
