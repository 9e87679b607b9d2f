// Stand-in for UnityEngine.Object: instance ids, names, Unity's "fake null" for destroyed objects,
// Destroy (end of frame) / DestroyImmediate, DontDestroyOnLoad, Instantiate and FindObjectsByType.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int _lastId;
        static readonly List<(Object target, float due)> _destroyQueue = new List<(Object, float)>();

        internal int _id;
        internal bool _destroyed;
        internal string _name = "";

        public Object()
        {
            _id = Interlocked.Increment(ref _lastId);
        }

        /// <summary>A component shares its GameObject's name, as in Unity.</summary>
        public string name
        {
            // A destroyed object still returns its name in this stub, unlike Unity, which throws a
            // MissingReferenceException when name is read on a destroyed object.
            get => this is Component c && c._gameObject != null ? c._gameObject._name : _name;
            set { if (this is Component c && c._gameObject != null) c._gameObject._name = value; else _name = value; }
        }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = Interlocked.Increment(ref _lastId);
            return copy;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        /// <summary>Destroys at the end of the current frame (or once <paramref name="t"/> seconds have passed).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj))
            {
                _destroyQueue.Add((obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        /// <summary>Moves the object's root into the DontDestroyOnLoad scene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // A child object here moves its whole root hierarchy into the DontDestroyOnLoad scene.
            // Unity acts only on a root GameObject or a component on one, and for any other object
            // it logs a warning and does nothing.
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (!IsNull(go))
            {
                go.transform.root.gameObject._scene = SceneManager.DontDestroyScene;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, t => t.SetPositionAndRotation(position, rotation));

        /// <summary>Active, not destroyed objects of type T (components, or GameObjects themselves).</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.Live())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    found.Add(g);
                }
                foreach (Component c in go._components)
                {
                    if (c is T t && !c._destroyed)
                    {
                        found.Add(t);
                    }
                }
            }
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                found.Sort((a, b) => a._id.CompareTo(b._id));
            }
            return found.ToArray();
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyHierarchy();
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                c.DestroyComponent();
            }
            else
            {
                obj._destroyed = true;
            }
        }

        /// <summary>End of frame: destroys what is due; destroys requested meanwhile run in the same pass.</summary>
        internal static void ProcessDestroyQueue()
        {
            for (int i = 0; i < _destroyQueue.Count; i++)
            {
                var (target, due) = _destroyQueue[i];
                if (due <= Time.time || IsNull(target))
                {
                    _destroyQueue.RemoveAt(i--);
                    DestroyNow(target);
                }
            }
        }
    }
}
