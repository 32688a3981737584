/*
 * Immutable description of one knock: who knocks, on which room, and the sender-local ID used to
 * match responses.
 */
namespace Tangle
{
    public class KnockRequest
    {
        public readonly uint knockRequestId;
        public readonly uint knockingUserId;
        public readonly uint roomId;

        public KnockRequest(uint knockRequestId, uint knockingUserId, uint roomId)
        {
            this.knockRequestId = knockRequestId;
            this.knockingUserId = knockingUserId;
            this.roomId = roomId;
        }
    }
}
