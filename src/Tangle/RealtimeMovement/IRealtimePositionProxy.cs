/*
 * Realtime-synced position for one bit, with a readiness flag, three ownership flags and a token
 * tied to disposal. Ownership is requested or cleared through Try methods that return a bool.
 */
#nullable enable
using System.Threading;

namespace Tangle.RealtimeMovement
{
    public interface IRealtimePositionProxy
    {
        bool IsReady { get; }
        bool IsOwnedLocally { get; }
        bool IsOwnedRemotely { get; }
        bool IsUnOwned { get; }
        Float3 Position { get; }
        uint BitID { get; }
        CancellationToken DisposeCancellationToken { get; }

        void SetRealtimePosition(Float3 position);

        bool TryRequestOwnership();

        bool TryClearOwnership();

        void Dispose();
    }
}
