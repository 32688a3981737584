// Stand-in for UniTask's Addressables support (Cysharp.Threading.Tasks): awaiting an AsyncOperationHandle
// resumes when it completes and throws its OperationException when it failed.
using System;
using System.Threading;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        public static UniTask<T>.Awaiter GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();
        public static UniTask.Awaiter GetAwaiter(this AsyncOperationHandle handle) => ((UniTask)handle.ToUniTask()).GetAwaiter();

        /// <summary>
        /// progress, timing and cancellationToken are ignored here, so no progress is reported and
        /// cancelling never ends the await, unlike UniTask, which reports progress and honours the
        /// token.
        /// </summary>
        public static UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var source = new UniTaskCompletionSource<T>();
            void Finish(AsyncOperationHandle<T> h)
            {
                if (h.Status == AsyncOperationStatus.Failed) source.TrySetException(h.OperationException ?? new Exception("Addressables operation failed"));
                else source.TrySetResult(h.Result);
            }
            if (handle.IsDone) Finish(handle);
            else handle.Completed += Finish;
            return source.Task;
        }

        public static UniTask<object> ToUniTask(this AsyncOperationHandle handle, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var source = new UniTaskCompletionSource<object>();
            void Finish(AsyncOperationHandle h)
            {
                if (h.Status == AsyncOperationStatus.Failed) source.TrySetException(h.OperationException ?? new Exception("Addressables operation failed"));
                else source.TrySetResult(h.Result);
            }
            if (handle.IsDone) Finish(handle);
            else handle.Completed += Finish;
            return source.Task;
        }
    }
}
