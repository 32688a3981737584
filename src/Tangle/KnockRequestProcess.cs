/*
 * Tracks one outgoing knock until a response arrives, the timeout fires or it is cancelled.
 * KnockTask completes with the received response, with a TimedOut response built locally, or as
 * cancelled. Each completion path also calls Dispose. Completion uses the Try variants of
 * TaskCompletionSource, so whichever path runs first wins and later ones are ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tangle
{
    public partial class KnockRequestProcess : IDisposable
    {
        public KnockRequest KnockRequest { get; private set; }
        public Task<KnockResponse> KnockTask => _knockTaskCompletionSource.Task;

        private CancellationTokenSource _requestTimeoutSource;
        private TaskCompletionSource<KnockResponse> _knockTaskCompletionSource;
        private readonly CancellationTokenRegistration _requestTimeoutRegistration;
        private readonly CancellationTokenRegistration _externalCancellationRegistration;
        
        public KnockRequestProcess(
            KnockRequest knockRequest,
            TimeSpan requestTimeoutDuration,
            CancellationToken externalCancellationToken)
        {
            KnockRequest = knockRequest;
            // Throws before any source or registration is created, so an already-cancelled token
            // produces no half-built process.
            externalCancellationToken.ThrowIfCancellationRequested();
            _knockTaskCompletionSource = new TaskCompletionSource<KnockResponse>();

            // Handle external cancellation
            _externalCancellationRegistration = externalCancellationToken.Register(() =>
            {
                // The external token cancels the task instead of giving it a result, so awaiting
                // callers see a TaskCanceledException, not a response.
                _knockTaskCompletionSource.TrySetCanceled();
                Dispose();
            });

            // Set up timeout
            _requestTimeoutSource = new CancellationTokenSource(requestTimeoutDuration);
            _requestTimeoutRegistration = _requestTimeoutSource.Token.Register(() =>
            {
                // The locally made timeout response puts the knocker's own ID in the
                // responding-user slot, because no other user answered.
                _knockTaskCompletionSource.TrySetResult(new KnockResponse(
                    knockRequest.knockingUserId,
                    knockRequest.knockRequestId,
                    knockRequest.knockingUserId,
                    KnockResponse.ResponseType.TimedOut));
                Dispose();
            });
        } 

        public void SetResult(KnockResponse knockResponse)
        {
            // Dispose runs before the task is completed here, while the timeout and cancel
            // callbacks complete first. TrySetResult makes a late response after a timeout a
            // no-op.
            Dispose();
            _knockTaskCompletionSource.TrySetResult(knockResponse);
        }
        
        public void CancelKnockRequest()
        {
            Dispose();
            // Completes as cancelled; if the task already finished, this changes nothing.
            _knockTaskCompletionSource.TrySetCanceled();
        }
    }
}
