/*
 * Hands out realtime position proxies keyed by bit id. A proxy is obtained asynchronously from a
 * reference position and a bit id, and a caller can stop syncing a given proxy.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tangle.RealtimeMovement
{
    public interface IMovementProvider
    {
        IReadOnlyDictionary<uint, IRealtimePositionProxy> ProxiesByBitID { get; }

        Task<IRealtimePositionProxy> GetOrCreatePositionProxy(Float3 referencePosition, uint bitID, CancellationToken cancellationToken);

        void UnSyncPosition(IRealtimePositionProxy realtimePositionProxy);
    }
}
