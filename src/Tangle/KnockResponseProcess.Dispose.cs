namespace Tangle
{
    public partial class KnockResponseProcess
    {
        /// <summary>
        /// Ends the process: the timeout and the external cancellation are dropped, and the answer
        /// methods throw from now on. Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            _timeoutRegistration.Dispose();
            _externalCancellationRegistration.Dispose();
            _responseTimeoutCancellationTokenSource?.Dispose();
            _responseTimeoutCancellationTokenSource = null;
        }
    }
}
