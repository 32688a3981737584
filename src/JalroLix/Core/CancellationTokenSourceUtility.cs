using System;
using System.Threading;

namespace JalroLix.Core
{
    public static class CancellationTokenSourceUtility
    {
        /// <summary>
        /// Cancels and disposes the source, then clears the reference. Safe on a null or already disposed source.
        /// </summary>
        public static void Release(ref CancellationTokenSource source)
        {
            var released = source;
            source = null;
            if (released == null) return;
            try { released.Cancel(); }
            catch (ObjectDisposedException) { }
            released.Dispose();
        }

        /// <summary>
        /// A source cancelled when this token or the other one is.
        /// </summary>
        public static CancellationTokenSource CreateLinkedCTS(this CancellationToken token, CancellationToken other)
        {
            return CancellationTokenSource.CreateLinkedTokenSource(token, other);
        }
    }

    /// <summary>
    /// A token that is cancelled by the given token or when the timeout passes.
    /// </summary>
    public sealed class LinkedTimeoutCancelTokenSource : IDisposable
    {
        readonly CancellationTokenSource _source;

        LinkedTimeoutCancelTokenSource(CancellationToken token, TimeSpan timeout)
        {
            _source = CancellationTokenSource.CreateLinkedTokenSource(token);
            _source.CancelAfter(timeout);
        }

        public CancellationToken Token => _source.Token;

        public static LinkedTimeoutCancelTokenSource FromSeconds(CancellationToken token, int seconds)
        {
            return new LinkedTimeoutCancelTokenSource(token, TimeSpan.FromSeconds(seconds));
        }

        public void Dispose() => _source.Dispose();
    }
}
