using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tangle
{
    /// <summary>A first-in first-out queue running at most MaxConcurrent requests at once (0: no limit).</summary>
    public interface IQueue : IDisposable
    {
        int MaxConcurrent { get; set; }
        uint NumQueued { get; }
        uint NumSent { get; }
        float Capacity { get; }
        bool IsQueueRunning { get; }
    }

    /// <summary>A request an IQueue runs when its turn comes.</summary>
    public interface IQueueable : IDisposable
    {
        string ID { get; }
        QueuedStatus Status { get; }
        Exception Exception { get; }
        bool IsComplete { get; }

        Task OnDequeuedAsync(CancellationToken cancellationToken);

        /// <summary>Called once the queue is done with the request, however it ended.</summary>
        void OnQueueFinalize();
    }

    /// <summary>
    /// Where a queued request stands. The first seven are the states; the rest are the names
    /// the queues and their inspectors use for them.
    /// </summary>
    public enum QueuedStatus
    {
        Queued,
        Started,
        Success,
        TimedOut,
        Cancelled,
        Error,
        CouldNotAuthenticate,
        IncompleteQueued = Queued,
        Sent = Started,
        Loading = Started,
        IncompleteDequeued = Started,
        Completed = Success,
        Complete = Success,
        CompleteDequeued = Success,
        Succesful = Success,
        Unreachable = TimedOut,
        Canceled = Cancelled,
        Failed = Error,
    }
}
