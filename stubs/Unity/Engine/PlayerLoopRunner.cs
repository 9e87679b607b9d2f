// Stand-in for the Unity player's startup and frame loop: runs [RuntimeInitializeOnLoadMethod]s in
// Unity's order, loads the first scene, then runs frames (time, FrameStarted, Start, Update,
// coroutines, LateUpdate, scene loads, end-of-frame destroys) until Application.Quit().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        internal static readonly List<Component> _updaters = new List<Component>();
        internal static readonly List<Component> _startQueue = new List<Component>();

        /// <summary>Raised at the start of every frame, after Time advances (for per-frame work of other stand-in parts).</summary>
        public static event Action FrameStarted;

        /// <summary>Calls the game's static [RuntimeInitializeOnLoadMethod] methods of one load type.</summary>
        public static void RunInitializers(Assembly game, RuntimeInitializeLoadType type)
        {
            Application._game ??= game;
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in game.GetTypes())
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == type)
                    {
                        try
                        {
                            m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        /// <summary>Unity's startup: every load type in order, loading <paramref name="firstScene"/> before AfterSceneLoad.</summary>
        public static void Boot(Assembly game, string firstScene)
        {
            Application._game = game;
            RunInitializers(game, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(game, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializers(game, RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadNow(firstScene, LoadSceneMode.Single);
            RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>One frame.</summary>
        public static void Frame()
        {
            Time.Advance();
            foreach (Delegate handler in FrameStarted?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    ((Action)handler)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            while (_startQueue.Count > 0)
            {
                Component[] batch = _startQueue.ToArray();
                _startQueue.Clear();
                foreach (Component c in batch)
                {
                    c._queuedStart = false;
                    if (!c._started && !c._destroyed && c._enabledCalled)
                    {
                        c._started = true;
                        c.Send(c.Messages.Start);
                    }
                }
            }
            RunUpdates(late: false);
            CoroutineRunner.Step();
            RunUpdates(late: true);
            SceneManager.ProcessPending();
            Object.ProcessDestroyQueue();
        }

        static void RunUpdates(bool late)
        {
            foreach (Component c in _updaters.ToArray())
            {
                if (c._enabledCalled && c._started && !c._destroyed)
                {
                    c.Send(late ? c.Messages.LateUpdate : c.Messages.Update);
                }
            }
        }

        /// <summary>
        /// Runs frames until Application.Quit(), paced to Application.targetFrameRate (60 when unset);
        /// then, as Unity does on quit, destroys every object and saves PlayerPrefs. Returns the exit code.
        /// </summary>
        public static int Run()
        {
            var clock = Stopwatch.StartNew();
            while (!Application._quitRequested)
            {
                double start = clock.Elapsed.TotalSeconds;
                Frame();
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = 1.0 / fps - (clock.Elapsed.TotalSeconds - start);
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            foreach (GameObject go in GameObject.Live())
            {
                if (go.transform._parent == null)
                {
                    Object.DestroyNow(go);
                }
            }
            PlayerPrefs.Save();
            return 0;
        }
    }
}
