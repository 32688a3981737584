/*
 * Client service whose connect step signs all agreements for the current user, using the context's
 * server URI and the user's auth token. A MessageException becomes a ServerError carrying its
 * code; otherwise the step reports Success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using OneOf.Types;

namespace Tangle
{
    public class AgreementSigningService : ClientService
    {
        public AgreementSigningService(ITangleLogger logger) : base(logger) { }
        
        protected override async Task<ServiceConnectionResult> ConnectInternal(CancellationToken cancellationToken)
        {
            try
            {
                await AbsurdServer.SignAllAgreements(Context.TangleEnvironmentSettings.AbsurdServerUri, Context.User.authToken, cancellationToken);
            }
            catch (MessageException messageException)
            {
                return new ServiceConnectionError(new ServerError(messageException.code));
            }

            return new Success();
        }
    }
}
