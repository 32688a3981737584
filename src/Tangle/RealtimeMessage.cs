/*
 * Realtime message envelope: a payload type, its string payload (JSON for knock messages), the
 * sender, and the recipient.
 */
using Tangle.Messaging;

namespace Tangle
{
    public class RealtimeMessage
    {
        /// <summary>
        /// A recipientId of 0 addresses everyone, and it is the constructor's default when no
        /// recipient is given.
        /// </summary>
        public const uint AllRecipientsId = 0;

        public readonly RealtimeMessageType payloadType;
        public readonly string payload;
        public readonly uint senderId;
        public readonly uint recipientId;

        public RealtimeMessage(RealtimeMessageType payloadType, string payload, uint senderId, uint recipientId = AllRecipientsId)
        {
            this.payloadType = payloadType;
            this.payload = payload;
            this.senderId = senderId;
            this.recipientId = recipientId;
        }
    }
}
