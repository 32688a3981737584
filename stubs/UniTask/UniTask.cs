// Stand-in for Cysharp UniTask (UniTask, UniTask<T>, UniTaskVoid, their async method builders,
// UniTaskCompletionSource): awaitables completed by a source that runs its continuations
// synchronously on the thread that completes it; a source may be awaited more than once.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Awaitables backed by a completion source that records success or an exception under a lock
    /// and then runs every continuation registered so far, synchronously, on the completing thread;
    /// a continuation added after completion runs at once. UniTask and UniTask&lt;T&gt; wrap such a
    /// source, and a null source counts as already completed, with UniTask&lt;T&gt; then holding
    /// its result inline. The async method builders create the source lazily, box the state machine
    /// at its first await and reuse that one runner for every later await. Unlike UniTask, whose
    /// sources check a short token so that a task from an async method may be awaited only once,
    /// these sources take no token and may be awaited repeatedly.
    /// </summary>
    public interface IUniTaskSource
    {
        bool IsCompleted { get; }
        void OnCompleted(Action continuation);
        void GetResult();
    }

    public interface IUniTaskSource<out T> : IUniTaskSource
    {
        new T GetResult();
    }

    public class UniTaskCompletionSource : IUniTaskSource
    {
        /// <summary>
        /// Cancelled and faulted share one state here, unlike UniTask, which reports them as
        /// distinct statuses; only the type of the stored exception tells them apart.
        /// </summary>
        int m_State; // 0 pending, 1 succeeded, 2 faulted or cancelled
        ExceptionDispatchInfo m_Error;
        Action m_Continuation;

        public UniTask Task => new UniTask(this);
        public bool IsCompleted => Volatile.Read(ref m_State) != 0;

        public bool TrySetResult() => Complete(null, null);
        public bool TrySetException(Exception exception) => Complete(ExceptionDispatchInfo.Capture(exception), null);
        public bool TrySetCanceled(CancellationToken cancellationToken = default) =>
            Complete(ExceptionDispatchInfo.Capture(new OperationCanceledException(cancellationToken)), null);

        protected bool Complete(ExceptionDispatchInfo error, Action storeResult)
        {
            Action continuation;
            lock (this)
            {
                if (m_State != 0) return false;
                storeResult?.Invoke();
                m_Error = error;
                continuation = m_Continuation;
                m_Continuation = null;
                Volatile.Write(ref m_State, error == null ? 1 : 2);
            }
            continuation?.Invoke();
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            lock (this)
                if (m_State == 0) { m_Continuation += continuation; return; }
            continuation();
        }

        public void GetResult()
        {
            if (!IsCompleted) throw new InvalidOperationException("UniTask is not completed yet");
            m_Error?.Throw();
        }
    }

    public class UniTaskCompletionSource<T> : UniTaskCompletionSource, IUniTaskSource<T>
    {
        T m_Result;

        public new UniTask<T> Task => new UniTask<T>(this);
        public bool TrySetResult(T result) => Complete(null, () => m_Result = result);

        public new T GetResult()
        {
            base.GetResult();
            return m_Result;
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        readonly IUniTaskSource m_Source;

        public UniTask(IUniTaskSource source) { m_Source = source; }

        public Awaiter GetAwaiter() => new Awaiter(m_Source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly IUniTaskSource m_Source;
            public Awaiter(IUniTaskSource source) { m_Source = source; }
            public bool IsCompleted => m_Source == null || m_Source.IsCompleted;
            public void GetResult() => m_Source?.GetResult();
            public void OnCompleted(Action continuation)
            {
                if (m_Source == null) continuation();
                else m_Source.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly IUniTaskSource<T> m_Source;
        readonly T m_Result;

        public UniTask(T result) { m_Source = null; m_Result = result; }
        public UniTask(IUniTaskSource<T> source) { m_Source = source; m_Result = default; }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.m_Source);
        public void Forget() => ((UniTask)this).Forget();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> m_Task;
            public Awaiter(UniTask<T> task) { m_Task = task; }
            public bool IsCompleted => m_Task.m_Source == null || m_Task.m_Source.IsCompleted;
            public T GetResult() => m_Task.m_Source == null ? m_Task.m_Result : m_Task.m_Source.GetResult();
            public void OnCompleted(Action continuation) => ((UniTask)m_Task).GetAwaiter().OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // Returned by fire-and-forget async methods; exceptions are logged by the builder.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    // The state machine is boxed at its first await; every later await resumes the same box.
    sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        TStateMachine m_StateMachine;

        public static Action Runner(ref Action runner, ref TStateMachine stateMachine)
        {
            if (runner != null) return runner;
            var box = new StateMachineBox<TStateMachine>();
            runner = box.Run;
            box.m_StateMachine = stateMachine; // copied after the builder inside it holds the runner
            return runner;
        }

        void Run() => m_StateMachine.MoveNext();
    }

    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskCompletionSource m_Promise;
        Action m_Runner;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => (m_Promise ??= new UniTaskCompletionSource()).Task;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => (m_Promise ??= new UniTaskCompletionSource()).TrySetResult();
        public void SetException(Exception exception) => (m_Promise ??= new UniTaskCompletionSource()).TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            m_Promise ??= new UniTaskCompletionSource();
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Runner(ref m_Runner, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskCompletionSource<T> m_Promise;
        Action m_Runner;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => (m_Promise ??= new UniTaskCompletionSource<T>()).Task;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T result) => (m_Promise ??= new UniTaskCompletionSource<T>()).TrySetResult(result);
        public void SetException(Exception exception) => (m_Promise ??= new UniTaskCompletionSource<T>()).TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            m_Promise ??= new UniTaskCompletionSource<T>();
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Runner(ref m_Runner, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action m_Runner;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) => UniTaskScheduler.PublishUnobservedTaskException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(StateMachineBox<TStateMachine>.Runner(ref m_Runner, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    // Where exceptions of forgotten tasks go: logged, except cancellations, which are dropped.
    static class UniTaskScheduler
    {
        /// <summary>
        /// Unlike UniTask's public scheduler, which first offers the exception to
        /// UnobservedTaskException handlers, this one has no such event and always logs every
        /// exception that is not a cancellation.
        /// </summary>
        public static void PublishUnobservedTaskException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) UnityEngine.Debug.LogException(exception);
        }
    }
}
