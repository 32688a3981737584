/*
 * Adapts a Sentry span so that disposing it finishes the span, which lets callers time work with
 * using.
 */
using Sentry;
namespace Tangle.App.Telemetry
{
    public class SentrySpan : ISpan
    {
        private readonly Sentry.ISpan sentrySpan;
        public SentrySpan(Sentry.ISpan sentrySpan)
        {
            this.sentrySpan = sentrySpan;
        }
        public void Finish() => sentrySpan.Finish();
        public void Dispose() => Finish();
    }
}
