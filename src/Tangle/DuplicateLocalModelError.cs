/*
 * Message-less client error for a duplicate local model in the realtime provider.
 */
namespace Tangle
{
    public class DuplicateLocalModelError : ClientError
    {
        public override ErrorCode Code => ErrorCode.RealtimeProvider_DuplicateLocalModel;
        
        public DuplicateLocalModelError()
        {
        }
    }
}
