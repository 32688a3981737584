// Stand-in for the backend SDK's retry helper `Utilities.RetryOnWebRequestErrorAsync`. It sits in
// JalroLix.Core.Unity, the one namespace its caller (TangleBackendProvider) imports besides
// JalroLix.AbsurdServer: a `Utilities` in JalroLix.AbsurdServer would clash in LoginView with
// Unity.Services.RemoteConfig.Utilities, which LoginView calls bare.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace JalroLix.Core.Unity
{
    public static class Utilities
    {
        private const int MaxAttempts = 3;

        // Runs the action; on a web or network error waits a short, growing delay and runs it again,
        // up to MaxAttempts in all. Any other exception (and cancellation) is rethrown at once.
        public static async Task RetryOnWebRequestErrorAsync(Func<int, TimeSpan, Task> action, CancellationToken cancellationToken)
        {
            for (int attempt = 1; ; attempt++)
            {
                var delay = TimeSpan.FromMilliseconds(200 * attempt);
                try
                {
                    await action(attempt, delay);
                    return;
                }
                catch (Exception e) when (attempt < MaxAttempts && !cancellationToken.IsCancellationRequested &&
                                          e is HttpRequestException or IOException or WebException or SocketException)
                {
                }
                await Task.Delay(delay, cancellationToken);
            }
        }
    }
}
