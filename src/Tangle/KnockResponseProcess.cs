/*
 * Handles a knock from another user on a room the local user is in. It waits for the local
 * decision, another user's answer, a timeout or external cancellation. Allowing, denying and
 * timing out each serialize a KnockResponse, broadcast it to everyone else and complete
 * KnockResponseTask. A response from another user completes the task without broadcasting.
 * External cancellation cancels the task without any broadcast. Apart from cancellation, each path
 * throws ObjectDisposedException once the process is marked disposed.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using Tangle.Messaging;

namespace Tangle
{
    public partial class KnockResponseProcess : IDisposable
    {
        public readonly KnockRequest RemoteKnockRequest;

        private uint _localUserId;
        private IMessageProvider _messageProvider;
        private readonly TaskCompletionSource<KnockResponse> _taskCompletionSource;
        private readonly CancellationTokenRegistration _timeoutRegistration;
        private readonly CancellationTokenRegistration _externalCancellationRegistration;
        private CancellationTokenSource _responseTimeoutCancellationTokenSource;

        public Task<KnockResponse> KnockResponseTask => _taskCompletionSource.Task;
        /// <summary>
        /// Read by every completion path. None of the code here sets it; the Dispose implementation
        /// lives in the class's other declaration.
        /// </summary>
        private bool _disposed = false;

        public KnockResponseProcess(
            uint localUserId,
            TimeSpan responseTimeoutDuration,
            KnockRequest remoteKnockRequest,
            IMessageProvider messageProvider,
            CancellationToken cancellationToken)
        {
            _localUserId = localUserId;
            RemoteKnockRequest = remoteKnockRequest;
            _messageProvider = messageProvider;
            _taskCompletionSource = new TaskCompletionSource<KnockResponse>();

            _responseTimeoutCancellationTokenSource = new CancellationTokenSource(responseTimeoutDuration);
            // Passing true runs SetTimedOut on the SynchronizationContext captured at
            // construction, if there is one, so the timeout broadcast happens on the same context
            // as the caller.
            _timeoutRegistration = _responseTimeoutCancellationTokenSource.Token.Register(SetTimedOut, true);
            // External cancellation goes to StopKnocking, which neither broadcasts nor disposes.
            // The task ends as cancelled, and other users get no answer from this client.
            _externalCancellationRegistration = cancellationToken.Register(StopKnocking);
        }

        public void AllowEntry()
        {
            if (_disposed)
                throw new ObjectDisposedException("Cannot AllowEntry, KnockResponseProcess was disposed");
            
            // The response keeps the remote knocker's user ID and request ID, so receivers can
            // match it to their own pending process. The local user is recorded as the responder.
            KnockResponse response = new KnockResponse(RemoteKnockRequest.knockingUserId, RemoteKnockRequest.knockRequestId, _localUserId,
                KnockResponse.ResponseType.EntryApproved);
            var knockResponseMessageJson = JsonConvert.SerializeObject(response);
            _messageProvider.SendMessageToEveryoneElse(RealtimeMessageType.KnockResponse, knockResponseMessageJson);
            
            // SetResult, unlike the Try variant, throws InvalidOperationException if the task has
            // already completed. So this must only be called while the knock is still pending.
            _taskCompletionSource.SetResult(response);
            Dispose();
        }
        
        public void DenyEntry()
        {
            if (_disposed)
                throw new ObjectDisposedException("Cannot DenyEntry, KnockResponseProcess was disposed");
            
            KnockResponse response = new KnockResponse(RemoteKnockRequest.knockingUserId, RemoteKnockRequest.knockRequestId, _localUserId,
                KnockResponse.ResponseType.EntryDenied);
            var knockResponseMessageJson = JsonConvert.SerializeObject(response);
            _messageProvider.SendMessageToEveryoneElse(RealtimeMessageType.KnockResponse, knockResponseMessageJson);
            
            _taskCompletionSource.SetResult(response);
            Dispose();
        }
        
        /// <summary>
        /// Used when another room member answered first. The remote response becomes this task's
        /// result, and nothing is broadcast, since that member already sent it.
        /// </summary>
        public void SetOtherUserResponded(KnockResponse otherUserKnockResponse)
        {
            if (_disposed)
                throw new ObjectDisposedException("Cannot SetOtherUserResponded, KnockResponseProcess was disposed");
            
            _taskCompletionSource.SetResult(otherUserKnockResponse);
            Dispose();
        }

        private void SetTimedOut()
        {
            if (_disposed)
                throw new ObjectDisposedException("Cannot SetTimedOut, KnockResponseProcess was disposed");
            // The timer can fire after a user decision has already completed the task. This return
            // keeps a TimedOut broadcast from following an approval or denial.
            if (_taskCompletionSource.Task.IsCompleted)
                return;
            
            KnockResponse response = new KnockResponse(RemoteKnockRequest.knockingUserId, RemoteKnockRequest.knockRequestId, _localUserId,
                KnockResponse.ResponseType.TimedOut);
            var knockResponseMessageJson = JsonConvert.SerializeObject(response);
            _messageProvider.SendMessageToEveryoneElse(RealtimeMessageType.KnockResponse, knockResponseMessageJson);
            
            _taskCompletionSource.SetResult(response);
            Dispose();
        }

        private void StopKnocking()
        {
            // TrySetCanceled does nothing if a response or timeout already completed the task.
            _taskCompletionSource.TrySetCanceled();
        }
    }
}
