// Stand-in for Unity's coroutines and yield instructions (Unity engine): a coroutine steps once per
// frame after Update, waits on WaitForSeconds in engine time, on CustomYieldInstruction, nested
// IEnumerators and Coroutines, AsyncOperations, the end of the frame and the fixed update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_End;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_End = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_End;
        public override void Reset() { m_End = Time.realtimeSinceStartup + waitTime; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    internal enum CoroutineWait { Frame, FixedUpdate, EndOfFrame }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_Running = new List<Coroutine>();
        internal readonly MonoBehaviour m_Owner;
        internal readonly string m_Invoke;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        readonly IEnumerator m_Routine;
        CoroutineWait m_WaitKind;
        Func<bool> m_Ready;
        int m_WaitFrame;
        internal bool m_Done;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string invoke)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Invoke = invoke;
            m_Stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string invoke = null)
        {
            var c = new Coroutine(owner, routine, invoke);
            s_Running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            m_Done = true;
            s_Running.Remove(this);
        }

        internal static void StopRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_Running.Where(c => c.m_Owner == owner && c.m_Routine == routine).ToList()) c.Stop();
        }

        internal static void StopAll(Component owner, string invoke = null, bool invokesOnly = false)
        {
            foreach (var c in s_Running.Where(c => ReferenceEquals(c.m_Owner, owner) && (invoke == null ? !invokesOnly || c.m_Invoke != null : c.m_Invoke == invoke)).ToList())
                c.Stop();
        }

        // Resumes every coroutine waiting for this point of the frame whose wait is over.
        internal static void Step(CoroutineWait point)
        {
            foreach (var c in s_Running.ToList())
                if (!c.m_Done && c.m_WaitKind == point && (point == CoroutineWait.EndOfFrame || Time.frameCount > c.m_WaitFrame) && (c.m_Ready == null || c.m_Ready()))
                    c.Advance();
        }

        void Advance()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                if (Wait(top.Current)) return;
            }
        }

        // Sets what the coroutine waits for; false when the yielded value is a nested routine to run now.
        bool Wait(object current)
        {
            m_WaitKind = CoroutineWait.Frame;
            m_Ready = null;
            m_WaitFrame = Time.frameCount;
            switch (current)
            {
                case null: return true;
                case WaitForSeconds w:
                    var end = Time.time + w.m_Seconds;
                    m_Ready = () => Time.time >= end;
                    return true;
                case WaitForEndOfFrame _: m_WaitKind = CoroutineWait.EndOfFrame; return true;
                case WaitForFixedUpdate _: m_WaitKind = CoroutineWait.FixedUpdate; return true;
                case Coroutine other: m_Ready = () => other.m_Done; return true;
                case AsyncOperation op: m_Ready = () => op.isDone; return true;
                case IEnumerator nested: m_Stack.Push(nested); return false;
                default: return true;
            }
        }
    }

    // A background operation (scene load, web request) that completes in a later frame.
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> s_Due = new List<AsyncOperation>();
        Action m_Work;
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        /// <summary>
        /// Progress here is only 0 until the operation completes and 1 after, unlike Unity, which
        /// reports fractional progress while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// Priority is stored but never read in this stub, unlike Unity, which uses it to order
        /// pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        public AsyncOperation() { }

        // Runs the work at the next frame's early update, then completes.
        internal AsyncOperation(Action work)
        {
            m_Work = work;
            s_Due.Add(this);
        }

        internal static void CompleteDue()
        {
            foreach (var op in s_Due.ToList())
            {
                // While allowSceneActivation is false, this stub skips the work entirely and
                // progress stays at 0, unlike Unity, which loads the scene up to progress 0.9
                // before waiting for activation.
                if (!op.allowSceneActivation) continue;
                s_Due.Remove(op);
                EngineLoop.Guard(() => op.m_Work?.Invoke());
                op.Complete();
            }
        }

        internal static void ResetAll() => s_Due.Clear();

        protected internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            var c = m_Completed;
            m_Completed = null;
            c?.Invoke(this);
        }
    }
}
