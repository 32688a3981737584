/*
 * Wraps a backend provider so that each login is timed inside a performance span, while other
 * calls are left to the proxy base class and the wrapped provider it receives.
 */
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.Telemetry;

public class PerformanceTrackedTangleBackendProvider : TangleBackendProviderProxy
{
    private readonly IPerformanceTracker _performanceTracker;
    public PerformanceTrackedTangleBackendProvider(ITangleBackendProvider tangleBackendProvider,
        IPerformanceTracker performanceTracker) : base(tangleBackendProvider)
    {
        _performanceTracker = performanceTracker;
    }
    public override async Task<User> Login(string emailAddress, string password, CancellationToken cancellationToken)
    {
        // The span is disposed when the login has completed.
        using var span = _performanceTracker
            .GetOrCreateActiveSpan("Backend Login", "UnityClient", "Login_Internal");
        // Awaiting here keeps the span open until the base login finishes or throws; returning the
        // task without awaiting would dispose the span at once.
        return await base.Login(emailAddress, password, cancellationToken);
    }
}
