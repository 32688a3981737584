/*
 * Message-less client error for failed data insertion in the realtime provider.
 */
namespace Tangle
{
    public class InsertionFailureError : ClientError
    {
        public override ErrorCode Code => ErrorCode.RealtimeProvider_FailedToInsertData;

        public InsertionFailureError()
        {
        }

    }
}
