using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core.Unity;
using OneOf.Types;

namespace Tangle
{
    /// <summary>
    /// Connects the session services to one server: first every service is prepared, then every
    /// one is initialized, each phase in dependency order (a service after the services its
    /// constructor takes), so while initializing a service can use what the others prepared. A
    /// failure or cancellation disconnects them all again, in reverse order; so does a service
    /// dropping out once connected.
    /// </summary>
    public class Session : ISession
    {
        private readonly IReadOnlyList<ISessionService> _services;
        private readonly ITangleLogger _logger;
        private CancellationTokenSource _connectCancellation;
        private Task _pendingConnect = Task.CompletedTask;
        private Task<SessionDisconnectResult> _pendingDisconnect;

        public SessionContext Context { get; private set; }
        public SessionConnectionState ConnectionState { get; private set; }

        public event Action Connected;
        public event Action<SessionDisconnectReason> Disconnected;
        public event Action<ServiceConnectionErrorWithContext> ConnectionFailed;

        public Session(List<ISessionService> sessionServices, ITangleLogger logger)
        {
            _services = InDependencyOrder(sessionServices.Distinct().ToList());
            _logger = logger;
        }

        /// <summary>
        /// Success once every service is connected; a service's failure comes back (and through
        /// ConnectionFailed) with that service. Cancelling throws OperationCanceledException.
        /// </summary>
        public async Task<SessionConnectionResult> Connect(SessionContext context, CancellationToken cancellationToken)
        {
            if (ConnectionState == SessionConnectionState.Disconnecting) await _pendingDisconnect;
            if (ConnectionState == SessionConnectionState.Connected) return new ServiceConnectionErrorWithContext(null, new AlreadyConnected());
            if (ConnectionState == SessionConnectionState.Connecting) return new ServiceConnectionErrorWithContext(null, new AlreadyConnecting());

            Context = context;
            ConnectionState = SessionConnectionState.Connecting;
            _connectCancellation = new CancellationTokenSource();
            var connecting = new TaskCompletionSource<bool>();
            _pendingConnect = connecting.Task;
            using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _connectCancellation.Token);
            try
            {
                var (failedService, result) = await ConnectServices(context, linkedCancellation.Token);
                if (result.IsT0)
                {
                    foreach (var service in _services) service.ServiceDisconnected += OnServiceDisconnected;
                    ConnectionState = SessionConnectionState.Connected;
                    Connected?.SafeInvoke(_logger.Exception);
                    return new Success();
                }

                await DisconnectServices(result.IsT1 ? (ServiceDisconnectReason)result.AsT1 : result.AsT2);
                Context = null;
                ConnectionState = SessionConnectionState.Disconnected;
                if (result.IsT1) throw new OperationCanceledException(linkedCancellation.Token);

                var failure = new ServiceConnectionErrorWithContext(failedService, result.AsT2);
                ConnectionFailed?.SafeInvoke(failure, _logger.Exception);
                return failure;
            }
            finally
            {
                _connectCancellation.Dispose();
                _connectCancellation = null;
                connecting.SetResult(true);
            }
        }

        /// <summary>
        /// Disconnects every service, newest dependency first, then raises Disconnected with the
        /// reason. A connect in progress is cancelled first (its caller gets the cancellation).
        /// </summary>
        public async Task<SessionDisconnectResult> Disconnect(SessionDisconnectReason reason)
        {
            if (ConnectionState == SessionConnectionState.Connecting)
            {
                _connectCancellation?.Cancel();
                await _pendingConnect;
            }
            if (ConnectionState == SessionConnectionState.Disconnected) return new Success();
            if (ConnectionState == SessionConnectionState.Disconnecting) return await _pendingDisconnect;

            var disconnecting = new TaskCompletionSource<SessionDisconnectResult>();
            _pendingDisconnect = disconnecting.Task;
            ConnectionState = SessionConnectionState.Disconnecting;
            foreach (var service in _services) service.ServiceDisconnected -= OnServiceDisconnected;
            await DisconnectServices(reason.Match<ServiceDisconnectReason>(requested => requested, serviceDisconnect => serviceDisconnect.Reason,
                invalidAuthorization => invalidAuthorization, clientDisconnect => clientDisconnect));
            Context = null;
            ConnectionState = SessionConnectionState.Disconnected;
            Disconnected?.SafeInvoke(reason, _logger.Exception);
            disconnecting.SetResult(new Success());
            return new Success();
        }

        // Runs Prepare on every service, then Initialize; stops at the first that does not succeed.
        private async Task<(ISessionService, ServiceConnectionResult)> ConnectServices(SessionContext context, CancellationToken cancellationToken)
        {
            foreach (bool initializing in new[] { false, true })
            {
                foreach (var service in _services)
                {
                    var result = cancellationToken.IsCancellationRequested ? new Cancelled()
                        : await ServiceStep.Run(() => initializing ? service.Initialize(cancellationToken) : service.Prepare(context, cancellationToken), _logger);
                    if (!result.IsT0) return (service, result);
                }
            }
            return (null, new Success());
        }

        private async Task DisconnectServices(ServiceDisconnectReason reason)
        {
            foreach (var service in _services.Reverse())
            {
                try
                {
                    await service.Disconnect(reason);
                }
                catch (Exception e)
                {
                    _logger.Exception(e);
                }
            }
        }

        private void OnServiceDisconnected(Service service, ServiceDisconnectReason reason)
        {
            if (ConnectionState == SessionConnectionState.Connected)
                _ = Disconnect(new SessionServiceDisconnect(service as SessionService, reason));
        }

        // Each service comes after the other services its constructor takes; otherwise the bound
        // order is kept (and a dependency cycle is broken in that order).
        private static IReadOnlyList<ISessionService> InDependencyOrder(List<ISessionService> services)
        {
            var dependencies = services.ToDictionary(service => service, service => services.Where(other => other != service &&
                service.GetType().GetConstructors().SelectMany(constructor => constructor.GetParameters())
                    .Any(parameter => parameter.ParameterType.IsInstanceOfType(other))).ToList());
            var ordered = new List<ISessionService>();
            while (ordered.Count < services.Count)
            {
                var remaining = services.Where(service => !ordered.Contains(service)).ToList();
                ordered.Add(remaining.FirstOrDefault(service => dependencies[service].All(ordered.Contains)) ?? remaining[0]);
            }
            return ordered;
        }
    }
}
