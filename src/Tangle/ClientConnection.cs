/*
 * Drives a list of client services through connect and disconnect. ConnectionState works as a
 * small state machine, so an overlapping call gets a status back instead of a second run. Connect
 * wraps each service call in ServiceStep.Run and rolls everything back on the first result that
 * isn't success. The services' ServiceDisconnected events are watched only while the client is
 * fully connected. Disconnect and the dropped-service handler share one path, and
 * _pendingDisconnect lets a later caller wait on an earlier run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    /// <summary>
    /// The signed-in user's connection: connects the client services in their bound order and
    /// disconnects them in reverse, the session first. A service that fails takes the others down
    /// again; so does one dropping out once connected.
    /// </summary>
    public class Client : IClient
    {
        private readonly List<IClientService> _services;
        private readonly ITangleLogger _logger;
        private Task _pendingDisconnect = Task.CompletedTask;

        public ClientContext Context { get; private set; }
        public ClientConnectionState ConnectionState { get; private set; }
        public ISession Session { get; }

        public event Action Connected;
        public event Action<ClientDisconnectReason> Disconnected;
        public event Action<ServiceConnectionErrorWithContext> ConnectionFailed;

        public Client(List<IClientService> clientServices, ISession session, ITangleLogger logger)
        {
            // Distinct drops repeated instances and keeps first-appearance order, so no service is
            // connected or disconnected twice in one pass.
            _services = clientServices.Distinct().ToList();
            Session = session;
            _logger = logger;
        }

        /// <summary>Cancelling throws OperationCanceledException once the services are down again.</summary>
        public async Task<OneOf<Success, AlreadyConnected, AlreadyConnecting, AlreadyDisconnecting, ServiceConnectionErrorWithContext>> Connect(ClientContext context, CancellationToken cancellationToken)
        {
            // Only Disconnected falls through; every other state returns its marker without
            // touching Context or the state.
            switch (ConnectionState)
            {
                case ClientConnectionState.Connected: return new AlreadyConnected();
                case ClientConnectionState.Connecting: return new AlreadyConnecting();
                case ClientConnectionState.Disconnecting: return new AlreadyDisconnecting();
            }

            Context = context;
            ConnectionState = ClientConnectionState.Connecting;
            foreach (var service in _services)
            {
                // A T0 result moves on to the next service; T1 leads to the cancellation path
                // below and T2 to the failure path.
                var result = await ServiceStep.Run(() => service.Connect(context, cancellationToken), _logger);
                if (result.IsT0) continue;

                // DisconnectServices walks the whole list, so the failed service and any services
                // not yet tried are asked to disconnect too.
                await DisconnectServices(result.IsT1 ? (ServiceDisconnectReason)result.AsT1 : result.AsT2);
                Context = null;
                ConnectionState = ClientConnectionState.Disconnected;
                // The state is reset before throwing, so a later Connect call is accepted.
                if (result.IsT1) throw new OperationCanceledException(cancellationToken);

                var failure = new ServiceConnectionErrorWithContext(service, result.AsT2);
                ConnectionFailed?.SafeInvoke(failure, _logger.Exception);
                return failure;
            }

            // Subscribed only after every service is up, so a drop during the loop can't start
            // Disconnect partway through connecting.
            foreach (var service in _services) service.ServiceDisconnected += OnServiceDisconnected;
            ConnectionState = ClientConnectionState.Connected;
            Connected?.SafeInvoke(_logger.Exception);
            return new Success();
        }

        /// <summary>Only a connected client disconnects; a second call waits for the first.</summary>
        public async Task Disconnect(ClientDisconnectReason reason)
        {
            // A caller that arrives mid-disconnect waits for that run to finish, then finds the
            // state Disconnected and returns.
            if (ConnectionState == ClientConnectionState.Disconnecting) await _pendingDisconnect;
            if (ConnectionState != ClientConnectionState.Connected) return;

            var disconnecting = new TaskCompletionSource<bool>();
            _pendingDisconnect = disconnecting.Task;
            ConnectionState = ClientConnectionState.Disconnecting;
            // Unhooked first, so services that drop because of this shutdown don't call back into
            // Disconnect.
            foreach (var service in _services) service.ServiceDisconnected -= OnServiceDisconnected;
            if (Session.ConnectionState != SessionConnectionState.Disconnected)
                await Session.Disconnect(reason);
            await DisconnectServices(reason);
            Context = null;
            ConnectionState = ClientConnectionState.Disconnected;
            Disconnected?.SafeInvoke(reason, _logger.Exception);
            disconnecting.SetResult(true);
        }

        private async Task DisconnectServices(ServiceDisconnectReason reason)
        {
            // Each exception is logged and the loop carries on, so one throwing service doesn't
            // leave earlier services connected.
            for (int i = _services.Count - 1; i >= 0; i--)
            {
                try
                {
                    await _services[i].Disconnect(reason);
                }
                catch (Exception e)
                {
                    _logger.Exception(e);
                }
            }
        }

        private void OnServiceDisconnected(Service service, ServiceDisconnectReason reason)
        {
            // Not awaited. The state check ignores drops reported while connecting or
            // disconnecting, and the as cast gives a null service when it isn't a ClientService.
            if (ConnectionState == ClientConnectionState.Connected)
                _ = Disconnect(new ClientServiceDisconnect(service as ClientService, reason));
        }
    }
}
