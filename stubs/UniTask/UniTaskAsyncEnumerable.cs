// Stand-in for Cysharp UniTask's async enumerables (IUniTaskAsyncEnumerable, the stream behind UnityEvent's
// OnInvokeAsAsyncEnumerable, Linq ForEachAwaitAsync / ForEachAwaitWithCancellationAsync): an event
// stream yields each invoke that arrives while the consumer waits for the next one (invokes while the
// consumer is busy are dropped, as in UniTask) and ends with OperationCanceledException on cancellation.
using System;
using System.Threading;
using UnityEngine.Events;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Turns UnityEvent invokes into an async stream: each enumerator listens to the event and to
    /// two tokens, completes the pending MoveNextAsync with true on an invoke and cancels it on
    /// either token, and ForEachAwaitWithCancellationAsync alternates MoveNextAsync and the action,
    /// disposing the enumerator at the end.
    /// </summary>
    public readonly struct AsyncUnit { }

    public interface IUniTaskAsyncEnumerable<out T>
    {
        IUniTaskAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default);
    }

    public interface IUniTaskAsyncEnumerator<out T>
    {
        T Current { get; }
        UniTask<bool> MoveNextAsync();
        UniTask DisposeAsync();
    }

    sealed class UnityEventAsyncEnumerable : IUniTaskAsyncEnumerable<AsyncUnit>
    {
        readonly UnityEvent m_Event;
        readonly CancellationToken m_Token;

        public UnityEventAsyncEnumerable(UnityEvent unityEvent, CancellationToken cancellationToken)
        {
            m_Event = unityEvent;
            m_Token = cancellationToken;
        }

        public IUniTaskAsyncEnumerator<AsyncUnit> GetAsyncEnumerator(CancellationToken cancellationToken = default) =>
            new Enumerator(m_Event, m_Token, cancellationToken);

        sealed class Enumerator : IUniTaskAsyncEnumerator<AsyncUnit>
        {
            readonly UnityEvent m_Event;
            readonly CancellationToken m_Token1, m_Token2;
            readonly CancellationTokenRegistration m_Registration1, m_Registration2;
            UniTaskCompletionSource<bool> m_Next;

            public Enumerator(UnityEvent unityEvent, CancellationToken token1, CancellationToken token2)
            {
                m_Event = unityEvent;
                m_Token1 = token1;
                m_Token2 = token2;
                m_Event.AddListener(OnInvoke);
                m_Registration1 = token1.Register(Cancel);
                m_Registration2 = token2.Register(Cancel);
            }

            public AsyncUnit Current => default;

            public UniTask<bool> MoveNextAsync()
            {
                m_Next = new UniTaskCompletionSource<bool>();
                if (m_Token1.IsCancellationRequested || m_Token2.IsCancellationRequested) Cancel();
                return m_Next.Task;
            }

            void Cancel() => m_Next?.TrySetCanceled(m_Token1.IsCancellationRequested ? m_Token1 : m_Token2);

            void OnInvoke() => m_Next?.TrySetResult(true);

            public UniTask DisposeAsync()
            {
                m_Event.RemoveListener(OnInvoke);
                m_Registration1.Dispose();
                m_Registration2.Dispose();
                return UniTask.CompletedTask;
            }
        }
    }
}

namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
        public static UniTask ForEachAwaitAsync<T>(this IUniTaskAsyncEnumerable<T> source, Func<T, UniTask> action,
            CancellationToken cancellationToken = default) =>
            source.ForEachAwaitWithCancellationAsync((item, _) => action(item), cancellationToken);

        public static async UniTask ForEachAwaitWithCancellationAsync<T>(this IUniTaskAsyncEnumerable<T> source,
            Func<T, CancellationToken, UniTask> action, CancellationToken cancellationToken = default)
        {
            var enumerator = source.GetAsyncEnumerator(cancellationToken);
            try
            {
                while (await enumerator.MoveNextAsync()) await action(enumerator.Current, cancellationToken);
            }
            finally { await enumerator.DisposeAsync(); }
        }
    }
}

namespace Cysharp.Threading.Tasks.Triggers
{
    // The namespace is imported by the app without using a member of it.
    static class TriggersNamespace { }
}
