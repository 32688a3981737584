/*
 * Answer to a knock, sent between clients as JSON and matched to its request by the pair of
 * knockRequestId and knockingUserId.
 */
namespace Tangle
{
    public class KnockResponse
    {
        public readonly uint knockingUserId; // should be the same User ID throughout a whole knock session
        public readonly uint knockRequestId;
        public readonly uint respondingUserId;
        public readonly ResponseType responseType;

        public KnockResponse(uint knockingUserId, uint knockRequestId, uint respondingUserId, ResponseType responseType)
        {
            this.knockingUserId = knockingUserId;
            this.knockRequestId = knockRequestId;
            this.respondingUserId = respondingUserId;
            this.responseType = responseType;
        }

        /// <summary>
        /// TimedOut is built locally when no answer comes in time; the other two values are
        /// decisions by a user in the room.
        /// </summary>
        public enum ResponseType
        {
            EntryApproved,
            EntryDenied,
            TimedOut
        }
    }
}
