/*
 * Base for services bound to a ClientContext. Connect stores the context, creates the lifecycle
 * token source and a completion source that marks the connect as pending, runs ConnectInternal
 * with a token linked to both the caller's and the lifecycle's, and disconnects again on any
 * non-success result. Disconnect releases the lifecycle source, waits out a pending connect, runs
 * DisconnectInternal, clears the context and raises ServiceDisconnected. Service derives
 * IsConnected and IsConnecting only from those two fields, so every path must leave them
 * consistent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    public abstract class ClientService : Service, IDisposable, IClientService
    {
        /// <summary>
        /// Set by Connect before ConnectInternal runs and reset to null at the end of Disconnect,
        /// so it is only populated while connecting or connected.
        /// </summary>
        public ClientContext Context { get; private set; }
        
        protected ClientService(ITangleLogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Only cancels the lifecycle token; it clears no fields, runs no DisconnectInternal and
        /// raises no disconnected event, which only Disconnect does.
        /// </summary>
        public virtual void Dispose()
        {
            if (LifecycleCancellationTokenSource != null)
            {
                _logger.Warning("Should call Disconnect before calling Dispose");
                LifecycleCancellationTokenSource.Cancel();
            }
        }

        public async Task<ServiceConnectionResult> Connect(ClientContext context, CancellationToken cancellationToken)
        {
            // These guards run before the cancellation check, so an already connected service
            // returns AlreadyConnected even for a cancelled token.
            if (IsConnected) { return new ServiceConnectionError(default(AlreadyConnected)); }
            if (IsConnecting) { return new ServiceConnectionError(default(AlreadyConnecting)); }
            cancellationToken.ThrowIfCancellationRequested();

            Context = context;
            LifecycleCancellationTokenSource = new CancellationTokenSource();
            // A non-null, unfinished completion source is what makes IsConnecting true and
            // IsConnected false during the await below.
            ConnectTaskCompletionSource = new TaskCompletionSource<ServiceConnectionResult>();
            
            // Cancelling either the caller's token or the lifecycle source cancels the token
            // handed to ConnectInternal.
            CancellationTokenSource linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, LifecycleCancellationTokenSource.Token);
            try
            {
                // A throw counts as a failed result, so the clean-up below still runs.
                ServiceConnectionResult connectInternalResult = await ServiceStep.Run(() => ConnectInternal(linkedCancellation.Token), _logger);
                // Each branch first completes ConnectTaskCompletionSource, which releases any
                // Disconnect awaiting it. On failure or cancellation the source is left completed
                // but non-null, so IsConnecting turns false while Disconnect tears the service
                // down.
                return await connectInternalResult.Match<Task<ServiceConnectionResult>>(success =>
                    {
                        ConnectTaskCompletionSource.SetResult(connectInternalResult);
                        // Cleared as SessionService does, so the service reports IsConnected.
                        ConnectTaskCompletionSource = null;
                        SendServiceConnectedEvent();
                        return Task.FromResult<ServiceConnectionResult>(success);
                    },
                    async cancelled => {
                        ConnectTaskCompletionSource.SetResult(cancelled);
                        // The Cancelled value becomes the disconnect reason through its implicit
                        // conversion to ServiceDisconnectReason.
                        await Disconnect(cancelled);
                        return cancelled;
                    },
                    async serviceConnectionError => {
                        ConnectTaskCompletionSource.SetResult(serviceConnectionError);
                        await Disconnect(serviceConnectionError);
                        return serviceConnectionError;
                    });
            }
            finally
            {
                linkedCancellation?.Dispose();
            }
        }

        public async Task Disconnect(ServiceDisconnectReason reason)
        {
            // No lifecycle source means never connected or already torn down, so the call returns
            // without running DisconnectInternal or raising an event.
            if (LifecycleCancellationTokenSource == null) { return; }
            
            CancellationTokenSourceUtility.Release(ref LifecycleCancellationTokenSource);
            // The source stays non-null after a failed or cancelled connect, so the Disconnect
            // that Connect itself makes also takes this branch; its task is already complete then,
            // and the await returns at once.
            if (ConnectTaskCompletionSource != null)
            {
                ServiceConnectionResult connectTaskResult = await ConnectTaskCompletionSource.Task;
                _logger.Warning("ClientService.Disconnect called mid-Connect. " +
                                $"Connect task result: {connectTaskResult.Value}");
            }
            // DisconnectInternal still sees Context; it is cleared only afterwards, before the
            // event fires.
            await DisconnectInternal(reason);
            Context = null;
            InvokeServiceDisconnectedEvent(reason);
        }

        protected virtual Task<ServiceConnectionResult> ConnectInternal(CancellationToken cancellationToken)
        {
            return Task.FromResult<ServiceConnectionResult>(new Success());
        }
        protected virtual Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Why the client as a whole disconnected: on request, because one client service disconnected,
    /// or because authorization became invalid. Implicit conversions let any of the three be
    /// returned directly.
    /// </summary>
    public class ClientDisconnectReason : OneOfBase<RequestedDisconnect, ClientServiceDisconnect, InvalidAuthorization>
    {
        public ClientDisconnectReason(OneOf<RequestedDisconnect, ClientServiceDisconnect, InvalidAuthorization> input) : base(input)
        {
        }
        
        public static implicit operator ClientDisconnectReason(RequestedDisconnect value)
            => new ClientDisconnectReason(value);
        public static implicit operator ClientDisconnectReason(ClientServiceDisconnect value)
            => new ClientDisconnectReason(value);
        public static implicit operator ClientDisconnectReason(InvalidAuthorization value)
            => new ClientDisconnectReason(value);
    }
    /// <summary>
    /// Pairs the service that disconnected with its own reason; the implicit conversion drops the
    /// service and yields just the reason.
    /// </summary>
    public class ClientServiceDisconnect
    {
        public readonly ClientService Service;
        public readonly ServiceDisconnectReason Reason;
        
        public ClientServiceDisconnect(ClientService service, ServiceDisconnectReason reason)
        {
            Service = service;
            Reason = reason;
        }
        
        public static implicit operator ServiceDisconnectReason(ClientServiceDisconnect value) => value.Reason;
    }
}
