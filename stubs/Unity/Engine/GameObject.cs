// Stand-in for UnityEngine.GameObject: component list, active state (Awake/OnEnable/OnDisable run as
// the object becomes active or inactive in the hierarchy), [RequireComponent], component lookup, tags,
// layers, scene membership and the registry of live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly HashSet<GameObject> _live = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal Scene _scene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, rect: false) { }

        /// <summary>A RectTransform in the list replaces the Transform, as in Unity.</summary>
        public GameObject(string name, params Type[] components)
            : this(name, Array.Exists(components ?? Type.EmptyTypes, t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            foreach (Type t in components ?? Type.EmptyTypes)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            _name = name;
            _scene = SceneManager.GetActiveScene();
            _live.Add(this);
            transform = rect ? new RectTransform() : new Transform();
            transform._gameObject = this;
            _components.Add(transform);
        }

        internal static GameObject[] Live() => _live.ToArray();

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string can be set as a tag, and CompareTag is a plain string comparison in this
        /// stub; Unity rejects tags that are not defined in the project and reports an error when
        /// comparing with one.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public Scene scene => transform.root.gameObject._scene;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent._gameObject.activeInHierarchy);

        /// <summary>
        /// Every primitive type gets the same MeshFilter, MeshRenderer and BoxCollider here, with
        /// no mesh assigned; Unity gives the filter the shape's mesh and fits the collider to the
        /// shape, such as a SphereCollider for a sphere or a MeshCollider for a plane.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (activeInHierarchy != was)
            {
                PropagateActive(!was);
            }
        }

        /// <summary>Runs Awake/OnEnable (or OnDisable) through this object and its self-active children.</summary>
        internal void PropagateActive(bool active)
        {
            foreach (Component c in _components.ToArray())
            {
                if (activeInHierarchy != active || _destroyed)
                {
                    return;
                }
                if (active)
                {
                    c.Activate();
                }
                else
                {
                    c.Deactivate();
                }
            }
            foreach (Transform child in transform._children.ToArray())
            {
                if (child._gameObject._activeSelf && child._parent == transform)
                {
                    child._gameObject.PropagateActive(active);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    ReplaceTransform();
                }
                return transform;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && GetComponent(req) == null)
                    {
                        AddComponent(req);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            if (activeInHierarchy)
            {
                c.Activate();
            }
            return c;
        }

        /// <summary>Swaps the plain Transform for a RectTransform in place, keeping parent, children and pose.</summary>
        void ReplaceTransform()
        {
            Transform old = transform;
            var rt = new RectTransform { _gameObject = this };
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt._parent = old._parent;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = rt;
            }
            rt._children.AddRange(old._children);
            foreach (Transform child in rt._children)
            {
                child._parent = rt;
            }
            _components[0] = transform = rt;
            old._destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform._children)
            {
                Collect(child._gameObject, includeInactive, list);
            }
        }

        /// <summary>OnDisable then OnDestroy through the hierarchy; then the whole hierarchy is gone.</summary>
        internal void DestroyHierarchy()
        {
            if (activeInHierarchy)
            {
                _activeSelf = false;
                PropagateActive(false);
            }
            SendDestroy();
            transform._parent?._children.Remove(transform);
            transform._parent = null;
            MarkDestroyed();
        }

        void SendDestroy()
        {
            foreach (Component c in _components.ToArray())
            {
                if (c._awoken && !c._destroyed)
                {
                    c._awoken = false;
                    c.Send(c.Messages.OnDestroy);
                }
            }
            foreach (Transform child in transform._children.ToArray())
            {
                child._gameObject.SendDestroy();
            }
        }

        void MarkDestroyed()
        {
            _destroyed = true;
            _live.Remove(this);
            foreach (Component c in _components)
            {
                c._destroyed = true;
            }
            foreach (Transform child in transform._children)
            {
                child._gameObject.MarkDestroyed();
            }
        }
    }
}
