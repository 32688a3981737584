/*
 * Message-less client error with the Unknown error code.
 */
namespace Tangle
{
    public class UnknownError : ClientError
    {
        public override ErrorCode Code => ErrorCode.Unknown;

        public UnknownError()
        {
        }

    }
}
