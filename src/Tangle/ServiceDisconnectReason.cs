/*
 * Union of reasons a service disconnects: an explicit request, a connect error, invalid
 * authorization, a client-level reason, cancellation or disposal, each convertible implicitly.
 * ClientService.Connect relies on the error and Cancelled conversions when it tears down after a
 * failed connect.
 */
using JalroLix.AbsurdServer;
using OneOf;

namespace Tangle
{
    public class ServiceDisconnectReason : OneOfBase<RequestedDisconnect, ServiceConnectionError, InvalidAuthorization, ClientDisconnectReason, Cancelled, Disposed>
    {
        public ServiceDisconnectReason(OneOf<RequestedDisconnect, ServiceConnectionError, InvalidAuthorization, ClientDisconnectReason, Cancelled, Disposed> reason) : base(reason)
        {
        }

        public static implicit operator ServiceDisconnectReason(RequestedDisconnect value)
            => new ServiceDisconnectReason(value);
        public static implicit operator ServiceDisconnectReason(ServiceConnectionError value)
            => new ServiceDisconnectReason(value);
        public static implicit operator ServiceDisconnectReason(InvalidAuthorization value)
            => new ServiceDisconnectReason(value);
        /// <summary>
        /// Nests the client-wide reason unchanged, so a service stopped because the client
        /// disconnected keeps that cause.
        /// </summary>
        public static implicit operator ServiceDisconnectReason(ClientDisconnectReason value)
            => new ServiceDisconnectReason(value);
        public static implicit operator ServiceDisconnectReason(Cancelled value)
            => new ServiceDisconnectReason(value);
        public static implicit operator ServiceDisconnectReason(Disposed value)
            => new ServiceDisconnectReason(value);
    }
}
