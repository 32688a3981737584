/*
 * Message-less client error reporting that the client version is invalid.
 */
namespace Tangle
{
    public class InvalidVersionError : ClientError
    {
        public override ErrorCode Code => ErrorCode.Client_VersionInvalid;
        public InvalidVersionError()
        {
        }
    }
}
