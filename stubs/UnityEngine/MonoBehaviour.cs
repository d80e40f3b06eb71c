// Stand-in for UnityEngine's MonoBehaviour, Coroutine and CustomYieldInstruction (Unity engine, not
// rebuilt): script messages (Awake, OnEnable, OnDisable, OnDrawGizmos) are found by reflection on
// the script's own, usually private, methods, and coroutines are stepped frame by frame as Unity
// does. Exceptions thrown by script messages and coroutines are logged, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        private bool _awoken;
        private bool _enabled;

        /// <summary>Runs the routine at once up to its first yield, then once per frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, false);
        }

        internal Coroutine StartCoroutine(IEnumerator routine, bool rethrow)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (gameObject != null && !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!", this);
                return null;
            }
            return CoroutineScheduler.Start(this, routine, rethrow);
        }

        /// <summary>Awake the first time, then OnEnable, unless Awake deactivated the object.</summary>
        internal void Activate()
        {
            if (!_awoken)
            {
                _awoken = true;
                ScriptMessages.Send(this, "Awake");
                if (gameObject != null && !gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (!_enabled)
            {
                _enabled = true;
                ScriptMessages.Send(this, "OnEnable");
            }
        }

        /// <summary>OnDisable, and the coroutines stop, as when Unity deactivates a GameObject.</summary>
        internal void Deactivate()
        {
            if (!_enabled)
            {
                return;
            }
            _enabled = false;
            ScriptMessages.Send(this, "OnDisable");
            CoroutineScheduler.StopAll(this);
        }
    }

    /// <summary>
    /// A running routine as a stack of enumerators: a yielded IEnumerator (nested routine,
    /// CustomYieldInstruction, AsyncOperationHandle) is pushed and stepped in the same frame, an
    /// ended one is popped and its parent resumes in the same frame, and any other yielded value
    /// (null included) waits for the next frame. A yielded Coroutine waits until it ends.
    /// </summary>
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly bool _rethrow;
        private bool _stopped;
        private ExceptionDispatchInfo _fault;

        internal readonly MonoBehaviour owner;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, bool rethrow)
        {
            this.owner = owner;
            _rethrow = rethrow;
            _stack.Push(routine);
        }

        internal bool isDone => _stopped || _stack.Count == 0;

        internal void Stop()
        {
            _stopped = true;
        }

        /// <summary>One frame's step. A fault ends the routine; it is logged, or kept for Run.</summary>
        internal void Step()
        {
            try
            {
                while (!_stopped && _stack.Count > 0)
                {
                    IEnumerator top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        _stack.Push(nested);
                    }
                    else if (yielded is Coroutine other)
                    {
                        _stack.Push(WaitUntilDone(other));
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _stopped = true;
                if (_rethrow)
                {
                    _fault = ExceptionDispatchInfo.Capture(e);
                }
                else
                {
                    Debug.LogException(e);
                }
            }
            if (_stopped)
            {
                _stack.Clear();
            }
        }

        internal void ThrowIfFaulted()
        {
            _fault?.Throw();
        }

        private static IEnumerator WaitUntilDone(Coroutine other)
        {
            while (!other.isDone)
            {
                yield return null;
            }
        }
    }

    /// <summary>A yield that holds its coroutine while keepWaiting is true, checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>The coroutines still running, stepped once per frame by StandInHost.PumpFrame.</summary>
    internal static class CoroutineScheduler
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();
        private static int _frameCount;

        internal static int frameCount => _frameCount;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, bool rethrow)
        {
            var coroutine = new Coroutine(owner, routine, rethrow);
            coroutine.Step();
            if (!coroutine.isDone)
            {
                lock (_running)
                {
                    _running.Add(coroutine);
                }
            }
            return coroutine;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            lock (_running)
            {
                foreach (Coroutine coroutine in _running)
                {
                    if (coroutine.owner == owner)
                    {
                        coroutine.Stop();
                    }
                }
            }
        }

        /// <summary>Steps the coroutines that were running when the frame began, in start order.</summary>
        internal static void PumpFrame()
        {
            Coroutine[] frame;
            lock (_running)
            {
                _frameCount++;
                frame = _running.ToArray();
            }
            foreach (Coroutine coroutine in frame)
            {
                if (!coroutine.isDone)
                {
                    coroutine.Step();
                }
            }
            lock (_running)
            {
                _running.RemoveAll(c => c.isDone);
            }
        }
    }

    /// <summary>Calls a script's message method (any visibility, most derived first) by name.</summary>
    internal static class ScriptMessages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(Object target, string message)
        {
            MethodInfo method = Find(target.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, message), out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                }
                _methods[(type, message)] = found;
                return found;
            }
        }
    }
}
