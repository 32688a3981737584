// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Addressables / Resource Manager package):
// AsyncOperationHandle(<T>) over an operation that runs its work at a later frame's EarlyUpdate (or at
// once on WaitForCompletion), then succeeds with a Result or fails with an OperationException (logged, as
// Unity's default exception handler does). Copies of a handle share the operation; releasing it makes
// every copy invalid. Completed callbacks added after completion run in the next frame. Task, as in
// Unity, ends with the Result even when the operation failed (default then): an awaiter that should
// throw must look at Status and OperationException.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// Each handle holds a shared operation and the version it had when the handle was made, so
    /// when Addressables.Release bumps the version, IsValid turns false for every copy; Finish runs
    /// the work only once, stores the status or exception, then runs the queued callbacks and task
    /// completions in the order they were added.
    /// </summary>
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal abstract class ResourceOperation
    {
        readonly List<(object key, Action run)> m_Completed = new List<(object, Action)>();
        internal int m_Version;
        internal bool m_IsDone;
        internal AsyncOperationStatus m_Status;
        internal Exception m_Exception;

        internal abstract object ResultObject { get; }
        protected abstract void Run();

        internal void Schedule() => EngineLoop.Register(EnginePhase.EarlyUpdate, () => { Finish(); return false; });

        internal void Finish()
        {
            if (m_IsDone) return;
            try
            {
                Run();
                m_Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                m_Exception = e;
                m_Status = AsyncOperationStatus.Failed;
                Debug.LogException(e);
            }
            m_IsDone = true;
            var callbacks = m_Completed.ToArray();
            m_Completed.Clear();
            foreach (var c in callbacks) EngineLoop.Guard(c.run);
        }

        internal void OnCompleted(object key, Action callback)
        {
            if (m_IsDone) EngineLoop.Post(callback);
            else m_Completed.Add((key, callback));
        }

        internal void RemoveCompleted(object key) => m_Completed.Remove(m_Completed.Find(c => Equals(c.key, key)));

        internal void AddCompleted<THandle>(Action<THandle> callback, THandle handle) => OnCompleted(callback, () => callback(handle));
        internal Task<object> ObjectTask => TaskOf(() => ResultObject);

        internal Task<T> TaskOf<T>(Func<T> result)
        {
            if (m_IsDone) return Task.FromResult(result());
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            m_Completed.Add((source, () => source.SetResult(result())));
            return source.Task;
        }
    }

    internal sealed class ResourceOperation<T> : ResourceOperation
    {
        readonly Func<T> m_Work;
        internal T m_Result;

        ResourceOperation(Func<T> work) { m_Work = work; }

        internal override object ResultObject => m_Result;
        internal Task<T> Task => TaskOf(() => m_Result);
        protected override void Run() => m_Result = m_Work();

        // An operation whose work runs at the next frame's EarlyUpdate.
        internal static AsyncOperationHandle<T> Start(Func<T> work)
        {
            var op = new ResourceOperation<T>(work);
            op.Schedule();
            return new AsyncOperationHandle<T>(op);
        }

        // An operation already complete with this result.
        internal static AsyncOperationHandle<T> Done(T result)
        {
            var op = new ResourceOperation<T>(() => result);
            op.Finish();
            return new AsyncOperationHandle<T>(op);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        readonly AsyncOperationHandle m_Handle;

        internal AsyncOperationHandle(ResourceOperation<TObject> op) { m_Handle = new AsyncOperationHandle(op, op.m_Version); }

        internal ResourceOperation<TObject> RawOp => (ResourceOperation<TObject>)m_Handle.RawOp;
        ResourceOperation<TObject> Op => (ResourceOperation<TObject>)m_Handle.Op;

        public bool IsValid() => m_Handle.IsValid();
        public bool IsDone => m_Handle.IsDone;
        public TObject Result => Op.m_Result;
        public AsyncOperationStatus Status => m_Handle.Status;
        public Exception OperationException => m_Handle.OperationException;
        public float PercentComplete => m_Handle.PercentComplete;

        public TObject WaitForCompletion() { m_Handle.WaitForCompletion(); return Result; }
        public Task<TObject> Task => Op.Task;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => Op.AddCompleted(value, this);
            remove => Op.RemoveCompleted(value);
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => handle.m_Handle;
    }

    public struct AsyncOperationHandle
    {
        readonly ResourceOperation m_Op;
        readonly int m_Version;

        internal AsyncOperationHandle(ResourceOperation op, int version)
        {
            m_Op = op;
            m_Version = version;
        }

        internal ResourceOperation RawOp => m_Op;
        internal ResourceOperation Op => IsValid() ? m_Op : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => m_Op != null && m_Op.m_Version == m_Version;
        public bool IsDone => !IsValid() || m_Op.m_IsDone;
        public object Result => Op.ResultObject;
        public AsyncOperationStatus Status => Op.m_Status;
        public Exception OperationException => Op.m_Exception;
        /// <summary>
        /// In this stub, progress is only 0 until the operation finishes and 1 after, with nothing
        /// in between; Unity reports fractional progress while an operation is still loading.
        /// </summary>
        public float PercentComplete => Op.m_IsDone ? 1f : 0f;

        public object WaitForCompletion() { Op.Finish(); return Result; }
        public Task<object> Task => Op.ObjectTask;

        public event Action<AsyncOperationHandle> Completed
        {
            add => Op.AddCompleted(value, this);
            remove => Op.RemoveCompleted(value);
        }
    }
}
