// Stand-in for UnityEngine.SceneManagement: scenes are empty when loaded (the game fills them on
// sceneLoaded). LoadScene takes effect at the end of the frame: every root object of the old scene
// that is not in DontDestroyOnLoad is destroyed, the new scene becomes active, sceneLoaded is raised.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal SceneData _data;

        internal Scene(SceneData data)
        {
            _data = data;
        }

        public string name => _data?.Name;
    }

    internal sealed class SceneData
    {
        public string Name;
        public bool Loaded;
    }

    public static class SceneManager
    {
        /// <summary>Before the first scene loads, objects go to an unloaded placeholder; the first scene adopts them.</summary>
        static Scene _active = new Scene(new SceneData { Name = "" });
        static string _pending;
        static LoadSceneMode _pendingMode;

        internal static readonly Scene DontDestroyScene = new Scene(new SceneData { Name = "DontDestroyOnLoad", Loaded = true });

        /// <summary>Raised after a scene has loaded (UnityAction&lt;Scene, LoadSceneMode&gt; in Unity).</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            _pending = sceneName;
            _pendingMode = mode;
        }

        internal static void ProcessPending()
        {
            if (_pending != null)
            {
                string name = _pending;
                _pending = null;
                LoadNow(name, _pendingMode);
            }
        }

        internal static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            var scene = new Scene(new SceneData { Name = sceneName });
            if (mode == LoadSceneMode.Single)
            {
                SceneData old = _active._data;
                foreach (GameObject go in GameObject.Live())
                {
                    if (go.transform._parent == null && go._scene._data == old && !go._destroyed)
                    {
                        if (old.Loaded)
                        {
                            Object.DestroyNow(go);
                        }
                        else
                        {
                            go._scene = scene;
                        }
                    }
                }
                old.Loaded = false;
                _active = scene;
            }
            scene._data.Loaded = true;
            // The player's log names each scene it loads.
            Debug.Log($"Loaded scene '{sceneName}'");
            if (sceneLoaded == null)
            {
                return;
            }
            foreach (Action<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                try
                {
                    handler(scene, mode);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
