#nullable enable
using System.Threading;
using System.Threading.Tasks;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    /// <summary>
    /// A named network service that has a connection as some point which can also be disconnected.
    /// </summary>
    public interface ISessionService : IService
    {
        SessionContext Context { get; }

        /// <summary>
        /// Connect, Prepare and Initialize all return ServiceConnectionResult, so any of the three
        /// steps can fail on its own.
        /// </summary>
        Task<ServiceConnectionResult> Connect(SessionContext context, CancellationToken cancellationToken);
        Task<ServiceConnectionResult> Prepare(SessionContext context, CancellationToken cancellationToken);
        /// <summary>
        /// Initialize takes no context, so it works on the one already set by Connect or Prepare.
        /// </summary>
        Task<ServiceConnectionResult> Initialize(CancellationToken cancellationToken);

        /// <summary>
        /// When the service is not connected, NotConnected is returned instead of an exception.
        /// </summary>
        Task<OneOf<Success, NotConnected>> Disconnect(ServiceDisconnectReason reason);
    }
}
