// Stand-in for the Unity engine's player loop (Unity engine): the one static driver that runs frames on
// the main thread. The player and the tests call RunFrame/RunFrames/RunUntil; libraries hook phases
// through Register. Time is the engine's own clock: each frame advances it by a fixed step, so waits
// measured in engine time pass as fast as frames run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The phases of a frame, in order, as the player loop runs them; Last* run at the end of their phase.
    public enum EnginePhase
    {
        Initialization, LastInitialization, EarlyUpdate, LastEarlyUpdate, FixedUpdate, LastFixedUpdate,
        PreUpdate, LastPreUpdate, Update, LastUpdate, PreLateUpdate, LastPreLateUpdate,
        PostLateUpdate, LastPostLateUpdate, TimeUpdate, LastTimeUpdate
    }

    public static class EngineLoop
    {
        public const float FrameStep = 1f / 60f;
        static readonly List<Func<bool>>[] s_Hooks = Enumerable.Range(0, 16).Select(_ => new List<Func<bool>>()).ToArray();
        static readonly EngineSynchronizationContext s_Context = new EngineSynchronizationContext();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float at)> s_PendingDestroy = new List<(Object, float)>();
        internal static readonly HashSet<Object> s_Live = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<(Action action, bool afterUpdate)> s_Pending = new List<(Action, bool)>();

        public static Thread MainThread { get; private set; }
        public static bool IsMainThread => Thread.CurrentThread == MainThread;
        public static SynchronizationContext Context => s_Context;
        public static bool QuitRequested { get; internal set; }
        public static bool InFrame { get; private set; }

        // Runs hooks of one phase each frame until the hook returns false.
        public static void Register(EnginePhase phase, Func<bool> moveNext)
        {
            lock (s_Hooks) s_Hooks[(int)phase].Add(moveNext);
        }

        // Queues an action for the main thread (runs in the next frame's Update phase).
        public static void Post(Action action) => s_Context.Post(_ => action(), null);

        // Makes the calling thread the main thread with the engine's synchronization context.
        public static void AttachToCurrentThread()
        {
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // Destroys every object and scene and clears the clock and hooks; the calling thread becomes the main thread.
        public static void Reset()
        {
            AttachToCurrentThread();
            foreach (var go in s_Live.OfType<GameObject>().Where(g => g.transform != null && g.transform.parent == null).ToList())
                Object.DestroyImmediate(go);
            foreach (var o in s_Live.ToList()) Object.DestroyImmediate(o);
            s_Live.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_PendingDestroy.Clear(); s_Pending.Clear();
            Coroutine.s_Running.Clear();
            AsyncOperation.ResetAll();
            lock (s_Hooks) foreach (var h in s_Hooks) h.Clear();
            s_Context.Clear();
            SceneManager.ResetScenes();
            Time.ResetClock();
            QuitRequested = false;
            ResetHandlers?.Invoke();
        }

        // Libraries with static state (pools, singletons) clear it here when the engine is reset.
        public static event Action ResetHandlers;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        // Runs frames until the condition holds or the real-time timeout passes; idle frames wait a little
        // for work posted from other threads.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) return false;
                if (RunFrame() == 0) s_Context.WaitForWork(1);
            }
            return true;
        }

        // Runs frames at the target frame rate until Application.Quit or the condition.
        public static void RunForever(Func<bool> stop = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            var next = TimeSpan.Zero;
            while (!QuitRequested && (stop == null || !stop()))
            {
                RunFrame();
                // Each frame is due one frame time (at the rate now set) after the one before, whatever work
                // is queued; a late frame does not make the next ones run early to catch up.
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                next += TimeSpan.FromSeconds(1.0 / rate);
                if (next < clock.Elapsed) next = clock.Elapsed;
                Thread.Sleep(next - clock.Elapsed);
                s_Context.WaitForWork(0);
            }
        }

        // One frame; returns how many posted continuations it ran.
        public static int RunFrame()
        {
            if (MainThread == null) AttachToCurrentThread();
            if (!IsMainThread) throw new InvalidOperationException("EngineLoop runs on the main thread only");
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            InFrame = true;
            int ran = 0;
            try
            {
                Time.Advance();
                RunHooks(EnginePhase.Initialization); RunHooks(EnginePhase.LastInitialization);
                RunHooks(EnginePhase.EarlyUpdate);
                AsyncOperation.CompleteDue();
                RunHooks(EnginePhase.LastEarlyUpdate);
                RunHooks(EnginePhase.FixedUpdate);
                // In this stub FixedUpdate runs exactly once per frame, whatever fixedDeltaTime
                // is. Unity runs it zero or more times per frame, so that fixed steps keep pace
                // with elapsed time.
                CallAll("FixedUpdate");
                Coroutine.Step(CoroutineWait.FixedUpdate);
                RunHooks(EnginePhase.LastFixedUpdate);
                RunHooks(EnginePhase.PreUpdate); RunHooks(EnginePhase.LastPreUpdate);
                RunHooks(EnginePhase.Update);
                RunStarts();
                CallAll("Update");
                Coroutine.Step(CoroutineWait.Frame);
                ran = s_Context.RunPending();
                RunPendingActions();
                RunHooks(EnginePhase.LastUpdate);
                ProcessDestroys();
                RunHooks(EnginePhase.PreLateUpdate);
                CallAll("LateUpdate");
                RunHooks(EnginePhase.LastPreLateUpdate);
                ProcessDestroys();
                RunHooks(EnginePhase.PostLateUpdate);
                Renderer.Cull();
                CallAll("OnGUI");
                Coroutine.Step(CoroutineWait.EndOfFrame);
                RunHooks(EnginePhase.LastPostLateUpdate);
                ProcessDestroys();
                RunHooks(EnginePhase.TimeUpdate); RunHooks(EnginePhase.LastTimeUpdate);
            }
            finally
            {
                InFrame = false;
                SynchronizationContext.SetSynchronizationContext(previous ?? s_Context);
            }
            return ran;
        }

        internal static void Defer(Action action) => s_Pending.Add((action, true));

        static void RunPendingActions()
        {
            var now = s_Pending.ToList();
            s_Pending.Clear();
            foreach (var p in now) Guard(p.action);
        }

        static void RunHooks(EnginePhase phase)
        {
            List<Func<bool>> list;
            lock (s_Hooks) list = s_Hooks[(int)phase].ToList();
            if (list.Count == 0) return;
            var done = new List<Func<bool>>();
            foreach (var hook in list)
            {
                bool keep = false;
                try { keep = hook(); }
                catch (Exception e) { Debug.LogException(e); }
                if (!keep) done.Add(hook);
            }
            if (done.Count > 0) lock (s_Hooks) foreach (var d in done) s_Hooks[(int)phase].Remove(d);
        }

        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var list = s_PendingStart.ToList();
                s_PendingStart.Clear();
                foreach (var b in list)
                    if (b && b.isActiveAndEnabled && !b.m_Started)
                    {
                        b.m_Started = true;
                        var result = EngineLoop.Call(b, "Start");
                        if (result is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
                    }
            }
        }

        static void CallAll(string message)
        {
            if (s_Behaviours.Count == 0) return;
            foreach (var b in s_Behaviours.ToList())
                if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled && MessageOf(b.GetType(), message) != null)
                    Call(b, message);
        }

        internal static void ProcessDestroys()
        {
            while (true)
            {
                var due = s_PendingDestroy.Where(p => p.at <= Time.time).ToList();
                if (due.Count == 0) return;
                foreach (var p in due) s_PendingDestroy.Remove(p);
                foreach (var p in due) if (!p.obj.m_Destroyed) Object.DestroyNow(p.obj);
            }
        }

        // ---- message dispatch (Awake, Update, ... found by name on the script's class chain) ----
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo MessageOf(Type type, string name, int args = 0)
        {
            var key = (type, name + args);
            if (s_Messages.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            s_Messages[key] = m;
            return m;
        }

        internal static object Call(Object target, string message, params object[] args)
        {
            var m = MessageOf(target.GetType(), message, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static int ExecutionOrder(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttribute<DefaultExecutionOrder>(false);
                if (a != null) return a.order;
            }
            return 0;
        }

        internal static void AddBehaviour(MonoBehaviour b)
        {
            int order = ExecutionOrder(b.GetType());
            int i = s_Behaviours.Count;
            while (i > 0 && ExecutionOrder(s_Behaviours[i - 1].GetType()) > order) i--;
            s_Behaviours.Insert(i, b);
        }
    }

    // The main thread's SynchronizationContext: continuations from other threads queue here and run in a frame.
    sealed class EngineSynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        readonly SemaphoreSlim m_Signal = new SemaphoreSlim(0);

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue((d, state));
            m_Signal.Release();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (EngineLoop.IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        internal int RunPending()
        {
            int n = m_Queue.Count, ran = 0;
            while (ran < n && m_Queue.TryDequeue(out var item))
            {
                ran++;
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return ran;
        }

        internal void WaitForWork(int milliseconds)
        {
            if (m_Queue.IsEmpty) m_Signal.Wait(milliseconds);
            while (m_Signal.CurrentCount > 0) m_Signal.Wait(0);
        }

        internal void Clear()
        {
            while (m_Queue.TryDequeue(out _)) { }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// In this stub this is the same as deltaTime, while Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
        /// <summary>
        /// In this stub this advances only through Advance and Skip, so it counts frames times
        /// FrameStep rather than wall-clock time as in Unity. For example, 120 frames give exactly
        /// 2.0 seconds however long they took.
        /// </summary>
        public static double realtimeSinceStartupAsDouble { get; private set; }

        /// <summary>
        /// Each frame adds the fixed FrameStep (1/60 s) whatever real time passed, where Unity
        /// measures the actual frame time. With timeScale 0.5, deltaTime is 1/120 and time grows by
        /// that much per frame, while unscaledTime still grows by 1/60.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = EngineLoop.FrameStep;
            deltaTime = unscaledDeltaTime * timeScale;
            unscaledTime += unscaledDeltaTime;
            timeAsDouble += deltaTime;
            time = (float)timeAsDouble;
            realtimeSinceStartupAsDouble += unscaledDeltaTime;
        }

        // Moves the clock forward without running frames (for waits a test wants to skip).
        public static void Skip(float seconds)
        {
            timeAsDouble += seconds * timeScale;
            time = (float)timeAsDouble;
            unscaledTime += seconds;
            realtimeSinceStartupAsDouble += seconds;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            timeAsDouble = realtimeSinceStartupAsDouble = 0;
            frameCount = 0;
            timeScale = 1;
        }
    }
}
