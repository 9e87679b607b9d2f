// Stand-in for UnityEngine.Component and Behaviour: the owner GameObject, lookups forwarded to it, and
// the lifetime of a component. Messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy) are found by reflection on any component type, private ones too, so stand-in components
// can use them like the game's MonoBehaviours do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken;
        internal bool _enabledCalled;
        internal bool _started;
        internal bool _queuedStart;
        MessageSet _messages;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual bool EnabledSelf => true;

        internal MessageSet Messages => _messages ??= MessageSet.For(GetType());

        /// <summary>Calls a message; an exception is logged so one bad component can't stop the loop.</summary>
        internal void Send(MethodInfo message)
        {
            if (message == null)
            {
                return;
            }
            try
            {
                // Any message that returns an IEnumerator is started as a coroutine on a
                // MonoBehaviour, so Awake, OnEnable and Update can run as coroutines in this stub
                // too; Unity runs Start this way but not Awake or Update.
                object result = message.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine && this is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>The object became active in the hierarchy (or the component was added to an active one).</summary>
        internal void Activate()
        {
            if (!_awoken)
            {
                _awoken = true;
                Send(Messages.Awake);
            }
            if (EnabledSelf && !_enabledCalled && !_destroyed && _gameObject.activeInHierarchy)
            {
                Enable();
            }
        }

        internal void Deactivate()
        {
            if (_enabledCalled)
            {
                Disable();
            }
            CoroutineRunner.StopAll(this);
        }

        internal void Enable()
        {
            _enabledCalled = true;
            MessageSet m = Messages;
            if (m.Update != null || m.LateUpdate != null)
            {
                PlayerLoopRunner._updaters.Add(this);
            }
            if (!_started && !_queuedStart && (m.Start != null || m.Update != null || m.LateUpdate != null))
            {
                _queuedStart = true;
                PlayerLoopRunner._startQueue.Add(this);
            }
            Send(m.OnEnable);
        }

        internal void Disable()
        {
            _enabledCalled = false;
            PlayerLoopRunner._updaters.Remove(this);
            Send(Messages.OnDisable);
        }

        internal void DestroyComponent()
        {
            Deactivate();
            if (_awoken)
            {
                _awoken = false;
                Send(Messages.OnDestroy);
            }
            _gameObject._components.Remove(this);
            _destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        /// <summary>Runs OnEnable/OnDisable when it changes while the object is active in the hierarchy.</summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_destroyed || _gameObject == null || !_gameObject.activeInHierarchy || !_awoken)
                {
                    return;
                }
                if (value && !_enabledCalled)
                {
                    Enable();
                }
                else if (!value && _enabledCalled)
                {
                    Disable();
                }
            }
        }

        public bool isActiveAndEnabled => _enabledCalled && !_destroyed;

        internal override bool EnabledSelf => _enabled;
    }

    /// <summary>The message methods of one component type, looked up once.</summary>
    internal sealed class MessageSet
    {
        static readonly Dictionary<Type, MessageSet> _cache = new Dictionary<Type, MessageSet>();

        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;

        public static MessageSet For(Type type)
        {
            if (!_cache.TryGetValue(type, out MessageSet set))
            {
                _cache[type] = set = new MessageSet
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                };
            }
            return set;
        }

        /// <summary>The most derived parameterless instance method of that name, any visibility.</summary>
        static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }
    }
}
