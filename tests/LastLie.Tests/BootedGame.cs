using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LastLie.Core;
using LastLie.Gameplay;
using LastLie.Networking;
using LastLie.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace LastLie.Tests
{
    /// <summary>
    /// The game keeps static state, so the test process boots it once, as the player does, and
    /// drives it through its own UI; tests that need it share one collection and run in turn.
    /// </summary>
    public static class BootedGame
    {
        static bool _booted;

        public static UIManager Manager => UIManager.Instance;

        public static void Boot()
        {
            if (_booted) return;
            _booted = true;
            Environment.SetEnvironmentVariable("LASTLIE_PREFS_DIR", Path.Combine(Path.GetTempPath(), "lastlie-tests", Guid.NewGuid().ToString("N")));
            PlayerLoopRunner.Boot(typeof(AppBootstrap).Assembly, "MainMenu");
            Frames(3);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                PlayerLoopRunner.Frame();
                Thread.Sleep(5);
            }
        }

        /// <summary>Runs frames until the condition holds; false after the timeout.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 15f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Frames(1);
            }
            return true;
        }

        static string Label(Button b) => b.GetComponentInChildren<TextMeshProUGUI>(true).text;

        /// <summary>Presses the screen's active button with this label.</summary>
        public static void Click(UIScreen screen, string label)
        {
            var button = screen.Root.GetComponentsInChildren<Button>().First(b => Label(b) == label);
            Assert.True(button.IsInteractable(), label + " is not interactable");
            button.onClick.Invoke();
            Frames(2);
        }

        /// <summary>The screen's input field with this placeholder (the nth, for repeated ones).</summary>
        public static TMP_InputField Field(UIScreen screen, string placeholder, int nth = 0) =>
            screen.Root.GetComponentsInChildren<TMP_InputField>().Where(f => ((TMP_Text)f.placeholder).text == placeholder).ElementAt(nth);

        /// <summary>Whether any visible text on the canvas contains this.</summary>
        public static bool Shows(string text) =>
            Manager.Canvas.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text != null && t.text.Contains(text));

        /// <summary>Leaves any room and waits for the menu.</summary>
        public static void BackToMenu()
        {
            if (ConnectionService.Instance.State != ConnectionState.Offline) ConnectionService.Instance.Leave();
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && (Manager.Menu.Visible || Manager.Play.Visible)));
            if (Manager.Play.Visible) Click(Manager.Play, "Back");
            Assert.True(RunUntil(() => Manager.Menu.Visible));
        }

        /// <summary>Menu → Play → host on a free port, until the lobby shows; returns the port.</summary>
        public static int HostFromPlayPage()
        {
            Click(Manager.Menu, "Play");
            Assert.True(RunUntil(() => Manager.Play.Visible));
            int port = FreePort();
            Field(Manager.Play, "Port").text = port.ToString();
            Click(Manager.Play, "Host room");
            Assert.True(RunUntil(() => Manager.Lobby.Visible && GameSession.Instance != null));
            return port;
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    [CollectionDefinition("Booted game", DisableParallelization = true)]
    public class BootedGameCollection { }
}
