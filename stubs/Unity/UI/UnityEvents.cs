// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners kept in
// the order they were added and run by Invoke; there are no persistent (inspector) listeners.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// The listener list. Listeners may be UnityActions or System.Actions: a lambda or method group
    /// binds to the UnityAction overload (higher priority), a variable typed Action to the other.
    /// </summary>
    public abstract class UnityEventBase
    {
        private protected readonly List<Delegate> _calls = new List<Delegate>();
    }

    public class UnityEvent : UnityEventBase
    {
        [OverloadResolutionPriority(1)]
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void AddListener(Action call) => _calls.Add(call);

        /// <summary>Runs a snapshot of the listeners, so a listener may add or remove listeners.</summary>
        public void Invoke()
        {
            foreach (var call in _calls.ToArray())
            {
                if (call is UnityAction u) u(); else ((Action)call)();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        [OverloadResolutionPriority(1)]
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void AddListener(Action<T0> call) => _calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in _calls.ToArray())
            {
                if (call is UnityAction<T0> u) u(arg0); else ((Action<T0>)call)(arg0);
            }
        }
    }
}
