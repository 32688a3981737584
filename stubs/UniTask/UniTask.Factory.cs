// Stand-in for Cysharp UniTask's factory methods (UniTask.Delay, Yield, NextFrame, WaitUntil, WhenAll,
// ...): frame-timed waits are hooks on the engine loop (UnityEngine.EngineLoop) in the phase named by
// their PlayerLoopTiming, so they resume on the main thread in that frame and phase; delays are
// measured on the engine clock. Cancellation is checked on each tick and ends the wait with
// OperationCanceledException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    // Same names and order as UnityEngine.EnginePhase.
    public enum PlayerLoopTiming
    {
        Initialization, LastInitialization, EarlyUpdate, LastEarlyUpdate, FixedUpdate, LastFixedUpdate,
        PreUpdate, LastPreUpdate, Update, LastUpdate, PreLateUpdate, LastPreLateUpdate,
        PostLateUpdate, LastPostLateUpdate, TimeUpdate, LastTimeUpdate
    }

    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }

    // Resumes at the next run of a phase; registered only when awaited, so a thread that awaits it
    // always resumes on the main thread. SwitchToMainThread's form does not wait when already there.
    public readonly struct YieldAwaitable
    {
        readonly PlayerLoopTiming m_Timing;
        readonly bool m_OffMainThreadOnly;

        internal YieldAwaitable(PlayerLoopTiming timing, bool offMainThreadOnly)
        {
            m_Timing = timing;
            m_OffMainThreadOnly = offMainThreadOnly;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly YieldAwaitable m_Awaitable;
            public Awaiter(YieldAwaitable awaitable) { m_Awaitable = awaitable; }
            public bool IsCompleted => m_Awaitable.m_OffMainThreadOnly && EngineLoop.IsMainThread;
            public void GetResult() { }
            public void OnCompleted(Action continuation) =>
                EngineLoop.Register((EnginePhase)m_Awaitable.m_Timing, () => { continuation(); return false; });
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var source = new UniTaskCompletionSource();
            source.TrySetCanceled(cancellationToken);
            return source.Task;
        }

        public static UniTask Create(Func<UniTask> factory) => factory();
        public static UniTask<T> Create<T>(Func<UniTask<T>> factory) => factory();
        public static void Void(Func<UniTaskVoid> asyncAction) => asyncAction().Forget();
        public static void Void(Func<CancellationToken, UniTaskVoid> asyncAction, CancellationToken cancellationToken) =>
            asyncAction(cancellationToken).Forget();

        // Runs `done` once per frame in the phase of `timing` until it returns true.
        static UniTask Tick(PlayerLoopTiming timing, CancellationToken cancellationToken, Func<bool> done)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var source = new UniTaskCompletionSource();
            EngineLoop.Register((EnginePhase)timing, () =>
            {
                if (cancellationToken.IsCancellationRequested) { source.TrySetCanceled(cancellationToken); return false; }
                try
                {
                    if (!done()) return true;
                    source.TrySetResult();
                }
                catch (Exception e) { source.TrySetException(e); }
                return false;
            });
            return source.Task;
        }

        public static YieldAwaitable Yield() => new YieldAwaitable(PlayerLoopTiming.Update, false);
        public static YieldAwaitable Yield(PlayerLoopTiming timing) => new YieldAwaitable(timing, false);
        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) =>
            Tick(timing, cancellationToken, () => true);

        public static YieldAwaitable SwitchToMainThread() => new YieldAwaitable(PlayerLoopTiming.Update, true);

        public static UniTask NextFrame(CancellationToken cancellationToken) => NextFrame(PlayerLoopTiming.Update, cancellationToken);
        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return Tick(timing, cancellationToken, () => Time.frameCount != frame);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default) => Tick(timing, cancellationToken, predicate);

        public static UniTask WaitForEndOfFrame(MonoBehaviour coroutineRunner, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var source = new UniTaskCompletionSource();
            coroutineRunner.StartCoroutine(EndOfFrame(source, cancellationToken));
            return source.Task;
        }

        static IEnumerator EndOfFrame(UniTaskCompletionSource source, CancellationToken cancellationToken)
        {
            yield return new WaitForEndOfFrame();
            if (cancellationToken.IsCancellationRequested) source.TrySetCanceled(cancellationToken);
            else source.TrySetResult();
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        // DeltaTime sums Time.deltaTime from the next frame on; the others measure the engine's
        // unscaled or real-time clock.
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            double seconds = delayTimeSpan.TotalSeconds, elapsed = 0;
            int startFrame = Time.frameCount;
            Func<double> clock = delayType == DelayType.Realtime ? () => Time.realtimeSinceStartupAsDouble : () => Time.unscaledTime;
            double start = clock();
            if (delayType != DelayType.DeltaTime) return Tick(delayTiming, cancellationToken, () => clock() - start >= seconds);
            return Tick(delayTiming, cancellationToken, () =>
            {
                if (Time.frameCount == startFrame) return false;
                elapsed += Time.deltaTime;
                return elapsed >= seconds;
            });
        }

        // Completes when all complete; the first exception fails it at once.
        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var all = tasks.ToArray();
            var source = new UniTaskCompletionSource();
            int left = all.Length;
            if (left == 0) return CompletedTask;
            foreach (var task in all)
                task.Observe(e =>
                {
                    if (e != null) source.TrySetException(e);
                    else if (Interlocked.Decrement(ref left) == 0) source.TrySetResult();
                });
            return source.Task;
        }

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static async UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks)
        {
            var all = tasks.ToArray();
            await WhenAll(all.Select(t => (UniTask)t));
            return all.Select(t => t.GetAwaiter().GetResult()).ToArray();
        }

        // Completes with the index of the first task to complete, or its exception.
        public static UniTask<int> WhenAny(IEnumerable<UniTask> tasks)
        {
            var source = new UniTaskCompletionSource<int>();
            int index = 0;
            foreach (var task in tasks)
            {
                int i = index++;
                task.Observe(e => { if (e != null) source.TrySetException(e); else source.TrySetResult(i); });
            }
            return source.Task;
        }

        // Runs on; an exception other than a cancellation is logged. (An instance method here, so that
        // callers without the namespace imported find it.)
        public void Forget() => Observe(e => { if (e != null) UniTaskScheduler.PublishUnobservedTaskException(e); });

        // Calls `then` with null or the task's exception once it completes.
        internal void Observe(Action<Exception> then)
        {
            var awaiter = GetAwaiter();
            void Finish()
            {
                try { awaiter.GetResult(); }
                catch (Exception e) { then(e); return; }
                then(null);
            }
            if (awaiter.IsCompleted) Finish();
            else awaiter.OnCompleted(Finish);
        }
    }
}
