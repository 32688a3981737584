/*
 * A session that is connected with a context and later disconnected with a reason. ConnectionState
 * reports the current phase. Events announce connection, disconnection and connection failures,
 * and both Connect and Disconnect return result objects.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tangle
{
    public interface ISession
    {
        SessionContext Context { get; }
        SessionConnectionState ConnectionState { get; }

        event Action Connected;
        event Action<SessionDisconnectReason> Disconnected;

        event Action<ServiceConnectionErrorWithContext> ConnectionFailed;

        Task<SessionConnectionResult> Connect(SessionContext context, CancellationToken cancellationToken);

        Task<SessionDisconnectResult> Disconnect(SessionDisconnectReason reason);
    }
}
