namespace Tangle
{
    /// <summary>Raised by the backend provider and the version checks; the client enforcer listens.</summary>
    public interface IClientAuthorizationMonitor : IAuthorizationMonitor { }

    /// <summary>Raised by session services (the membership heartbeat); the session enforcer listens.</summary>
    public interface ISessionAuthorizationMonitor : IAuthorizationMonitor { }
}
