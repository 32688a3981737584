/*
 * Starts a Sentry transaction and binds it to the scope when no span is active, otherwise opens a
 * child of the active span, and wraps the result.
 */
using Sentry;
namespace Tangle.App.Telemetry
{
    public class SentryPerformanceTracker : IPerformanceTracker
    {
        public ISpan GetOrCreateActiveSpan(string transactionLabel, string className,
            string functionName, string description = null)
        {
            // For example, "UnityClient" and "Login_Internal" give the operation
            // "UnityClient.Login_Internal".
            var opText = $"{className}.{functionName}";
            var activeSpan = SentrySdk.GetSpan();
            if (activeSpan == null)
            {
                var t = SentrySdk.StartTransaction(transactionLabel, opText);
                // Storing the transaction on the scope lets later calls find it through GetSpan
                // and nest as children.
                SentrySdk.ConfigureScope(scope => scope.Transaction = t);
                activeSpan = t;
            }
            else
            {
                activeSpan = activeSpan.StartChild(opText, description);
            }
            return new SentrySpan(activeSpan);
        }
        public void Dispose()
        {
        }
    }
}
