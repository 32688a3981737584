/*
 * Message-less client error for failed data removal in the realtime provider.
 */
namespace Tangle
{
    public class RemovalFailureError : ClientError
    {
        public override ErrorCode Code => ErrorCode.RealtimeProvider_FailedToRemoveData;
        public RemovalFailureError()
        {
        }

    }
}
