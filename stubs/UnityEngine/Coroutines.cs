// Stand-in for the Unity engine's coroutines and yield instructions. A routine runs at once up to
// its first yield; a yielded null or WaitForEndOfFrame resumes on a later frame; the other
// instructions are nested routines that wait while keepWaiting holds.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class Coroutine : CustomYieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        public override bool keepWaiting { get { return !done; } }
        internal bool ready { get { return !done && _frame < Host.frame; } }

        internal void Step()
        {
            while (!done && _stack.Count > 0)
            {
                var top = _stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                var nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    _stack.Push(nested);
                    continue;
                }
                _frame = Host.frame;
                return;
            }
            done = true;
        }
    }

    /// <summary>
    /// Treated here like a yielded null, so it resumes on the next frame; Unity resumes a
    /// WaitForEndOfFrame later in the same frame, after rendering.
    /// </summary>
    public sealed class WaitForEndOfFrame
    {
    }

    public sealed class WaitForSeconds : CustomYieldInstruction
    {
        float _until;

        public WaitForSeconds(float seconds)
        {
            // The end time is fixed when the instance is built, so yielding the same instance
            // again does not wait; Unity counts each wait from the yield.
            _until = Time.time + seconds;
        }

        public override bool keepWaiting { get { return Time.time < _until - 0.0001f; } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until - 0.0001f; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public class AsyncOperation : CustomYieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }
    }
}
