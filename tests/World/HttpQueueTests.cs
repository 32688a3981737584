/*
 * Tests how alice's session request queue orders, limits, cancels and disposes requests, using a
 * loopback server that records each path and then holds its response until s_Held completes. Queue
 * resets the world, creates a new hold and server and sets the queue's limit. Because responses
 * are held, the number of paths received shows how many requests are in flight at once. Each test
 * completes the hold once it has checked the held state.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tangle;
using Tangle.App.Queue;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static WorldClient;

// Job 29's request queue: HttpRequestQueue as UnitySessionInstaller binds it runs at most MaxConcurrent
// requests at once, the rest waiting their turn in order; a caller's cancel ends its request without a retry,
// and disposing the queue ends the requests still waiting without sending them.
public class HttpQueueTests
{
    /// <summary>
    /// Static, because the server handler and the assertions share it across threads.
    /// </summary>
    static readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
    /// <summary>
    /// Completing this releases every held response at once; Queue replaces it on each call.
    /// </summary>
    static TaskCompletionSource<bool> s_Held;

    static HttpRequestQueue Queue(int limit, out Uri site)
    {
        Reset();
        Received.Clear();
        // The handler captures this test's own source, so a source from an earlier test cannot
        // release it.
        var held = s_Held = new TaskCompletionSource<bool>();
        site = LoopbackServer.Start(async context =>
        {
            Received.Enqueue(context.Request.Url.AbsolutePath);
            await held.Task;
            await Respond(context, ("text/plain", new byte[1]));
        });
        var queue = Join("alice").App.Resolve<HttpRequestQueue>();
        queue.MaxConcurrent = limit; // as its inspector sets it
        return queue;
    }

    [Fact]
    public void RequestsRunWithinTheConcurrencyLimitInOrder()
    {
        var queue = Queue(2, out var site);
        var requests = Enumerable.Range(0, 5).Select(i => queue.QueueRequestAsync(default, new Uri(site, "r" + i))).ToArray();
        Until(() => Received.Count == 2, "two requests are sent");
        // Extra frames give the queue time to send more if it were going to break the limit.
        EngineLoop.RunFrames(5);
        // Two are in flight and three are waiting while the queue keeps running.
        Assert.Equal((2u, 3u, true), (queue.NumSent, queue.NumQueued, queue.IsQueueRunning));
        // The two requests in flight arrive in either order, so they are sorted before comparing.
        Assert.Equal(new[] { "/r0", "/r1" }, Received.OrderBy(p => p));

        s_Held.SetResult(true);
        // Once the responses are released, the three waiting requests are sent and all five
        // complete.
        Until(() => requests.All(r => r.IsCompleted), "every request completes");
        Assert.All(requests, r => Assert.Equal(QueuedStatus.Success, r.Result.Status));
        Assert.Equal(5, Received.Count);
        Assert.False(queue.IsQueueRunning);
    }

    [Fact]
    public void ACancelledRequestIsNotRetriedAndDisposingEndsTheWaitingOnes()
    {
        var queue = Queue(1, out var site);
        var cancel = new CancellationTokenSource();
        // Only this request is given a cancellable token.
        var first = queue.QueueRequestAsync(cancel.Token, new Uri(site, "a"), 3);
        var second = queue.QueueRequestAsync(default, new Uri(site, "b"));
        var third = queue.QueueRequestAsync(default, new Uri(site, "c"));
        Until(() => Received.Count == 1, "the first is sent");
        cancel.Cancel();
        // Cancelling the request in flight frees the single slot, so the second is sent.
        Until(() => first.IsCompleted && Received.Count == 2, "the first ends and the second is sent");
        // Cancellation may show as a cancelled task or as a fault wrapping
        // OperationCanceledException; either passes.
        Assert.True(first.IsCanceled || first.Exception?.InnerException is OperationCanceledException);
        // "/a" was received only once, so the cancelled request was not sent again.
        Assert.Equal(new[] { "/a", "/b" }, Received);

        queue.Dispose();
        Until(() => third.IsCompleted, "the waiting request ends");
        // Disposing ends the waiting request with a Cancelled status instead of sending it.
        Assert.Equal(QueuedStatus.Cancelled, third.Result.Status);
        EngineLoop.RunFrames(5);
        // No further request reached the server after disposal.
        Assert.Equal(2, Received.Count);
        // Releases the held response so the server's handler can finish.
        s_Held.SetResult(true);
    }
}
