namespace Tangle
{
    public partial class KnockRequestProcess
    {
        /// <summary>
        /// Drops the timeout and the external cancellation, so neither can end the knock after
        /// this; KnockTask itself is left as it is. Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            _externalCancellationRegistration.Dispose();
            _requestTimeoutRegistration.Dispose();
            _requestTimeoutSource?.Dispose();
            _requestTimeoutSource = null;
        }
    }
}
