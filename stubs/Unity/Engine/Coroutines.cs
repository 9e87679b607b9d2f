// Stand-in for Unity's coroutines: Coroutine handles and the yield instructions (null, WaitForSeconds,
// WaitForSecondsRealtime, nested IEnumerators, other Coroutines), stepped once a frame after Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal Component _owner;
        internal IEnumerator _routine;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal int _frame;
        internal float _resumeAt = -1f;
        internal Coroutine _waitFor;
    }

    /// <summary>Waits in scaled time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>A yield that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f)
                {
                    _until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < _until)
                {
                    return true;
                }
                _until = -1f;
                return false;
            }
        }
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(Component owner, IEnumerator routine)
        {
            var c = new Coroutine { _owner = owner, _routine = routine };
            c._stack.Push(routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopAll(Component owner)
        {
            foreach (Coroutine c in _running)
            {
                if (ReferenceEquals(c._owner, owner))
                {
                    c._done = true;
                }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (not ones already advanced this frame).</summary>
        internal static void Step()
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._done || c._frame == Time.frameCount)
                {
                    continue;
                }
                if (c._owner._destroyed)
                {
                    c._done = true;
                    continue;
                }
                if (c._waitFor != null && !c._waitFor._done || c._resumeAt >= 0f && Time.time < c._resumeAt)
                {
                    continue;
                }
                c._waitFor = null;
                c._resumeAt = -1f;
                Advance(c);
            }
            _running.RemoveAll(c => c._done);
        }

        /// <summary>Runs the routine until it yields something that waits, or ends.</summary>
        static void Advance(Coroutine c)
        {
            c._frame = Time.frameCount;
            while (!c._done)
            {
                if (c._stack.Count == 0)
                {
                    c._done = true;
                    return;
                }
                IEnumerator top = c._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c._done = true;
                    return;
                }
                if (!more)
                {
                    c._stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        c._resumeAt = Time.time + w._seconds;
                        return;
                    case Coroutine other:
                        if (!other._done)
                        {
                            c._waitFor = other;
                            return;
                        }
                        break;
                    case IEnumerator nested:
                        c._stack.Push(nested);
                        break;
                    // Any other yielded value, such as a WaitForFixedUpdate or WaitForEndOfFrame,
                    // just resumes on the next Step, unlike Unity, which resumes those after the
                    // next physics step or at the end of the current frame.
                    default:
                        return;
                }
            }
        }
    }
}
