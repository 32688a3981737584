using System;

namespace Tangle.App.Telemetry
{
    /// <summary>Reports errors; each call returns the report's id.</summary>
    public interface IErrorTracker : IDisposable
    {
        string TrackException(Exception exception);
        string TrackMessage(string message);
    }

    /// <summary>
    /// Times work as spans: a new transaction when none is active, otherwise a child of the
    /// active span.
    /// </summary>
    public interface IPerformanceTracker : IDisposable
    {
        ISpan GetOrCreateActiveSpan(string transactionLabel, string className, string functionName, string description = null);
    }

    /// <summary>A timed piece of work; Finish (or Dispose) ends it.</summary>
    public interface ISpan : IDisposable
    {
        void Finish();
    }
}
