/*
 * Client error for a lost realtime connection, carrying a caller-supplied message.
 */
namespace Tangle
{
    public class ConnectionLostError : ClientError
    {
        public override ErrorCode Code => ErrorCode.RealtimeProvider_LostConnection;

        public ConnectionLostError(string message)
        {
            Message = message;
        }
    }
}
