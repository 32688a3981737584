/*
 * Message-less client error carrying the NOT_AUTHORIZED code.
 */
namespace Tangle
{
    public class NotAuthorizedError : ClientError
    {
        public override ErrorCode Code => ErrorCode.NOT_AUTHORIZED;
        public NotAuthorizedError()
        {
        }
    }
}
