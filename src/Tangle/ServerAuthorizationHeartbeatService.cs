/*
 * Checks through the backend, once right away and then once per HeartbeatPeriod, that the user
 * still has a membership for the current server. It raises AuthorizationInvalid once and stops
 * when no membership matches, or when a message error reports MemberNotFound. InitializeInternal
 * starts the loop on the lifecycle token and returns at once, and DisconnectInternal awaits the
 * loop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    /// <summary>
    /// One minute by default; the service uses a fresh default instance when no configuration is
    /// passed.
    /// </summary>
    public class ServerAuthorizationHeartbeatServiceConfiguration
    {
        public TimeSpan HeartbeatPeriod = TimeSpan.FromMinutes(1);
    }

    public class ServerAuthorizationHeartbeatService : SessionService, ISessionAuthorizationMonitor
    {
        private readonly ServerAuthorizationHeartbeatServiceConfiguration _configuration;
        private readonly ITangleBackendProvider _tangleBackendProvider;
        private Task _heartbeatTask;

        public event Action<IAuthorizationMonitor> AuthorizationInvalid;

        public ServerAuthorizationHeartbeatService(
            ITangleLogger logger,
            ITangleBackendProvider tangleBackendProvider,
            ServerAuthorizationHeartbeatServiceConfiguration configuration = null) : base(logger)
        {
            _tangleBackendProvider = tangleBackendProvider;
            _configuration = configuration ?? new ServerAuthorizationHeartbeatServiceConfiguration();
        }

        protected override Task<ServiceConnectionResult> InitializeInternal(
            System.Threading.CancellationToken cancellationToken)
        {
            // The task is stored but not awaited; it runs on the lifecycle token, not the
            // initialization token, so it keeps going after initialization returns.
            _heartbeatTask = HeartbeatMonitoringTask(LifecycleCancellationTokenSource.Token);
            return Task.FromResult<ServiceConnectionResult>(new Success());
        }

        /// <summary>
        /// Cancellation during the check or the delay ends the loop quietly. Any MessageException
        /// code other than MemberNotFound is rethrown, which ends the task faulted.
        /// </summary>
        private async Task HeartbeatMonitoringTask(System.Threading.CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    if (!await HasAccess(cancellationToken))
                    {
                        AuthorizationInvalid?.Invoke(this);
                        break;
                    }

                    await UniTask.Delay(_configuration.HeartbeatPeriod, DelayType.Realtime, PlayerLoopTiming.Update,
                        cancellationToken);
                }
                catch (MessageException msgEx)
                {
                    if (msgEx.code == JalroLix.AbsurdServer.ErrorCode.MemberNotFound)
                    {
                        AuthorizationInvalid?.Invoke(this);
                        break;
                    }

                    throw;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Virtual so the check can be replaced. It is true when any own membership carries the
        /// current server id, so an empty membership list gives false.
        /// </summary>
        public virtual async Task<bool> HasAccess(System.Threading.CancellationToken cancellationToken)
        {
            var memberships = await _tangleBackendProvider.GetAllOwnMemberships(Context.User.authToken, cancellationToken);
            return memberships.Any(membership => membership.serverId == Context.ServerInfo.serverId);
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Waits for the loop to end, so a fault rethrown from it surfaces here; there is no
            // loop when Initialize never ran.
            if (_heartbeatTask != null) await _heartbeatTask;
        }
    }
}
