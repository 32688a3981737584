/*
 * Sends exceptions and info-level messages to Sentry, returning each event id as a string.
 */
using System;
using Sentry;
namespace Tangle.App.Telemetry
{
    public class SentryErrorTracker : IErrorTracker
    {
        public string TrackException(Exception e)
        {
            var id = SentrySdk.CaptureException(e);
            return id.ToString();
        }
        public string TrackMessage(string message)
        {
            var id = SentrySdk.CaptureMessage(message, SentryLevel.Info);
            return id.ToString();
        }
        public void Dispose()
        {
            // The SDK is closed on dispose only when it is enabled.
            if (SentrySdk.IsEnabled)
            {
                SentrySdk.Close();
            }
        }
    }
}
