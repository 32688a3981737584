// Stand-in for Cysharp UniTask's extensions (SuppressCancellationThrow, AsUniTask, awaiting several
// UniTasks, awaiting AsyncOperation and ToUniTask, UnityEvent.OnInvokeAsAsyncEnumerable,
// GetCancellationTokenOnDestroy) and TimeoutController.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try { await task; return false; }
            catch (OperationCanceledException) { return true; }
        }

        public static async UniTask<(bool IsCanceled, T Result)> SuppressCancellationThrow<T>(this UniTask<T> task)
        {
            try { return (false, await task); }
            catch (OperationCanceledException) { return (true, default); }
        }

        // The UniTask completes on the caller's SynchronizationContext (the engine's main thread).
        public static UniTask AsUniTask(this Task task, bool useCurrentSynchronizationContext = true)
        {
            var source = new UniTaskCompletionSource();
            Continue(task, source, () => source.TrySetResult(), useCurrentSynchronizationContext);
            return source.Task;
        }

        public static UniTask<T> AsUniTask<T>(this Task<T> task, bool useCurrentSynchronizationContext = true)
        {
            var source = new UniTaskCompletionSource<T>();
            Continue(task, source, () => source.TrySetResult(task.Result), useCurrentSynchronizationContext);
            return source.Task;
        }

        /// <summary>
        /// When the caller asks for its context but no SynchronizationContext is set, this stub
        /// falls back to TaskScheduler.Current. UniTask calls
        /// TaskScheduler.FromCurrentSynchronizationContext directly, and that throws
        /// InvalidOperationException when there is no context.
        /// </summary>
        static void Continue(Task task, UniTaskCompletionSource source, Action succeed, bool onContext) =>
            task.ContinueWith(t =>
            {
                try { t.GetAwaiter().GetResult(); }
                catch (Exception e) { source.TrySetException(e); return; }
                succeed();
            }, onContext && SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current);

        public static UniTask.Awaiter GetAwaiter(this IEnumerable<UniTask> tasks) => UniTask.WhenAll(tasks).GetAwaiter();

        public static UniTask.Awaiter GetAwaiter(this (UniTask, UniTask) tasks) =>
            UniTask.WhenAll(tasks.Item1, tasks.Item2).GetAwaiter();
    }

    // Lets `xs.Select(async x => ...)` produce UniTasks, so the sequence can be awaited.
    public static class EnumerableAsyncExtensions
    {
        public static IEnumerable<UniTask> Select<T>(this IEnumerable<T> source, Func<T, UniTask> selector) =>
            Enumerable.Select(source, selector);
    }

    public static class UnityAsyncExtensions
    {
        // Resumes from the operation's completed event, as UniTask does.
        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            if (asyncOperation.isDone) return UniTask.CompletedTask.GetAwaiter();
            var source = new UniTaskCompletionSource();
            asyncOperation.completed += _ => source.TrySetResult();
            return source.Task.GetAwaiter();
        }

        // Polls the operation in the given phase, as UniTask does.
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            asyncOperation.isDone ? UniTask.CompletedTask : UniTask.WaitUntil(() => asyncOperation.isDone, timing, cancellationToken);

        public static IUniTaskAsyncEnumerable<AsyncUnit> OnInvokeAsAsyncEnumerable(this UnityEvent unityEvent, CancellationToken cancellationToken) =>
            new UnityEventAsyncEnumerable(unityEvent, cancellationToken);
    }

    public static class UniTaskCancellationExtensions
    {
        // Cancelled when the component (with its GameObject) is destroyed.
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component) => component.DestroyToken;
    }

    // A reusable timeout: Timeout starts a timer on the engine clock that cancels the returned token,
    // Reset stops the timer and keeps the token for the next Timeout.
    public sealed class TimeoutController : IDisposable
    {
        readonly DelayType m_DelayType;
        readonly PlayerLoopTiming m_Timing;
        CancellationTokenSource m_Source;
        int m_Timer;

        public TimeoutController(DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
        {
            m_DelayType = delayType;
            m_Timing = delayTiming;
        }

        public CancellationToken Timeout(TimeSpan timeout)
        {
            if (m_Source == null || m_Source.IsCancellationRequested) m_Source = new CancellationTokenSource();
            Fire(UniTask.Delay(timeout, m_DelayType, m_Timing), ++m_Timer, m_Source).Forget();
            return m_Source.Token;
        }

        async UniTaskVoid Fire(UniTask delay, int timer, CancellationTokenSource source)
        {
            await delay;
            if (timer == m_Timer) source.Cancel();
        }

        public void Reset() => m_Timer++;

        public void Dispose()
        {
            m_Timer++;
            m_Source?.Dispose();
        }
    }
}
