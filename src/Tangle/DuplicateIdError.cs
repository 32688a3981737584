/*
 * Client error for a duplicate unique id in the realtime provider; ToString appends the offending
 * id after the base error text.
 */
using System;

namespace Tangle
{
    public class DuplicateIdError : ClientError
    {
        public uint DuplicateId;
        
        public override ErrorCode Code => ErrorCode.RealtimeProvider_DuplicateUniqueId;

        public DuplicateIdError(uint duplicateId)
        {
            DuplicateId = duplicateId;
        }

        public override string ToString()
        {
            return base.ToString() + String.Format(", Duplicate Id [{0}]", DuplicateId);
        }
    }
}
