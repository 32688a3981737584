/*
 * Outcome of a service connect: Success, Cancelled or a ServiceConnectionError. Implicit
 * conversions let ConnectInternal implementations return any case directly, and
 * ClientService.Connect matches on exactly these three.
 */
using OneOf;
using OneOf.Types;

namespace Tangle
{
    public class ServiceConnectionResult : OneOfBase<Success, Cancelled, ServiceConnectionError>
    {
        public ServiceConnectionResult(OneOf<Success, Cancelled, ServiceConnectionError> input) : base(input)
        {
        }
        
        public static implicit operator ServiceConnectionResult(Success value)
            => new ServiceConnectionResult(value);
        public static implicit operator ServiceConnectionResult(Cancelled cancelled)
            => new ServiceConnectionResult(cancelled);
        public static implicit operator ServiceConnectionResult(ServiceConnectionError value)
            => new ServiceConnectionResult(value);
    }
}
