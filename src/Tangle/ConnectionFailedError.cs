/*
 * Message-less client error for a failed realtime provider connection.
 */
namespace Tangle
{
    public class ConnectionFailedError : ClientError
    {
        public override ErrorCode Code => ErrorCode.RealtimeProvider_FailedToConnect;
        
        public ConnectionFailedError()
        {
        }
    }
}
