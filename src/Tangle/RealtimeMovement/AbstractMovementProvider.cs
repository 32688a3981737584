/*
 * Base for movement services that keep a per-session map of position proxies keyed by uint id.
 * PrepareInternal creates the map and DisconnectInternal discards it, so AddProxy, RemoveProxy and
 * ProxiesByBitID work only between those two calls; subclasses create and unsync the proxies
 * themselves.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core;
using OneOf;
using OneOf.Types;

namespace Tangle.RealtimeMovement
{
    public abstract class AbstractMovementProvider : SessionService, IMovementProvider
    {
        private Dictionary<uint, IRealtimePositionProxy> _proxiesByBitID;

        public IReadOnlyDictionary<uint, IRealtimePositionProxy> ProxiesByBitID => _proxiesByBitID;

        protected AbstractMovementProvider(ITangleLogger logger) : base(logger)
        {
        }

        protected override Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext,
            CancellationToken cancellationToken)
        {
            // Initialize proxies dictionary on connection, as we don't have one prior to
            // initial setup.
            _proxiesByBitID = new Dictionary<uint, IRealtimePositionProxy>();
            return Task.FromResult<ServiceConnectionResult>(new Success());
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // After disconnect, ProxiesByBitID returns null and AddProxy or RemoveProxy throw
            // NullReferenceException until the next prepare.
            _proxiesByBitID = null;
            return Task.CompletedTask;
        }

        public abstract Task<IRealtimePositionProxy> GetOrCreatePositionProxy(Float3 referencePosition, uint bitID,
            CancellationToken cancellationToken);

        public abstract void UnSyncPosition(IRealtimePositionProxy realtimePositionProxy);

        protected OneOf<Success, DuplicateIdError> AddProxy(uint id, IRealtimePositionProxy proxy)
        {
            // TryAdd keeps the existing proxy for a repeated id and reports DuplicateIdError
            // rather than overwriting it.
            if (!_proxiesByBitID.TryAdd(id, proxy))
                return new DuplicateIdError(id);

            return new Success();
        }

        protected OneOf<Success, NotFound> RemoveProxy(uint bitId)
        {
            // An unknown id yields NotFound instead of throwing.
            if (!_proxiesByBitID.Remove(bitId))
                return new NotFound();
            
            return new Success();
        }
    }
}
