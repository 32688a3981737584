/*
 * Union of the ways a service connect can fail: client and server errors, unhandled exceptions,
 * state conflicts, cancellation and not-ready, with an implicit conversion from each case.
 * ServiceConnectionErrorWithContext pairs such an error with the service that produced it, for
 * reporting.
 */
using JalroLix.AbsurdServer;
using OneOf;

namespace Tangle
{
    public class ServiceConnectionError : OneOfBase<ClientError, ServerError, UnhandledError, AlreadyConnected, AlreadyConnecting, Cancelled, NotReady>
    {
        public ServiceConnectionError(OneOf<ClientError, ServerError, UnhandledError, AlreadyConnected, AlreadyConnecting, Cancelled, NotReady> error) : base(error)
        {
        }

        public static implicit operator ServiceConnectionError(ClientError value)
            => new ServiceConnectionError(value);
        public static implicit operator ServiceConnectionError(ServerError value)
            => new ServiceConnectionError(value);
        public static implicit operator ServiceConnectionError(UnhandledError value)
            => new ServiceConnectionError(value);
        /// <summary>
        /// Lets a raw server error code be returned directly; it is wrapped in a ServerError first,
        /// so it lands in the ServerError case.
        /// </summary>
        public static implicit operator ServiceConnectionError(JalroLix.AbsurdServer.ErrorCode value)
            => new ServiceConnectionError(new ServerError(value));
        public static implicit operator ServiceConnectionError(AlreadyConnected value)
            => new ServiceConnectionError(value);
        public static implicit operator ServiceConnectionError(AlreadyConnecting value)
            => new ServiceConnectionError(value);
        /// <summary>
        /// Cancelled is both a case here and a case of ServiceConnectionResult, so callers matching
        /// a result may meet it in either place.
        /// </summary>
        public static implicit operator ServiceConnectionError(Cancelled value)
            => new ServiceConnectionError(value);
        public static implicit operator ServiceConnectionError(NotReady value)
            => new ServiceConnectionError(value);
    }
    
    public class ServiceConnectionErrorWithContext
    {
        public readonly IService Service;
        public readonly ServiceConnectionError Error;
        
        public ServiceConnectionErrorWithContext(IService service, ServiceConnectionError error)
        {
            Service = service;
            Error = error;
        }
        
        public override string ToString() => $"{Service} Connection Error\n{Error}";
    }
}
