using System;
using System.Collections.Generic;
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;

namespace Tangle.Messaging
{    
    
    /// <summary>
    /// Maps user ids to the timestamp string of each updated profile.
    /// </summary>
    public class MemberProfileAlert
    {
        public MemberProfileAlert(Dictionary<uint, string> updatedProfileUserIdsAndTimestamps) 
        {
            UpdatedProfileUserIdsAndTimestamps = updatedProfileUserIdsAndTimestamps;
        }

        /// <summary>
        /// The user and dictionary of updated profiles
        /// </summary>
        public Dictionary<uint, string> UpdatedProfileUserIdsAndTimestamps;
    }

    /// <summary>
    /// Recipient id 0 means broadcast; a message with any other id is only delivered to that user.
    /// </summary>
    public abstract class AbstractMessageProvider : SessionService, IMessageProvider
    {
        /// <summary>
        /// An event that signals when a new realtime message
        /// has been received.
        /// </summary>
        public event Action<RealtimeMessage> MessageReceived;

        /// <summary>
        /// An event that signals when a new message is being
        /// sent through realtime.
        /// </summary>
        public event Action<RealtimeMessage> MessageSent;
        
        protected AbstractMessageProvider(ITangleLogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Sends a message to every single player in the session, including yourself
        /// </summary>
        /// <param name="payloadType"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public OneOf<Success, NotConnected> SendMessageToAll(RealtimeMessageType payloadType, string payload)
        {
            if (!IsConnected)
                return new NotConnected();

            // Local delivery happens only after the send to others succeeds, so a failed send
            // raises nothing locally.
            var messageToOthersResult = SendMessageToEveryoneElse(payloadType, payload);
            if (messageToOthersResult.TryPickT1(out var notConnected, out _))
                return notConnected;
            
            var senderId = Context.User.userId;

            // The self copy is addressed to 0 and never goes through ReceiveMessage.
            MessageReceived?.SafeInvoke(new RealtimeMessage(payloadType, payload, senderId, 0), _logger.Exception);
            return new Success();
        }

        /// <summary>
        /// Sends a message to everyone except self
        /// </summary>
        /// <param name="payloadType"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public OneOf<Success, NotConnected> SendMessageToEveryoneElse(RealtimeMessageType payloadType,
            string payload)
        {
            // 0 addresses all others; the sender's own echo, if any, is filtered only by recipient
            // id.
            return SendMessageTo(payloadType, payload, 0);
        }

        public OneOf<Success, NotConnected> SendMessageTo(RealtimeMessageType payloadType,
            string payload, uint receiverId)
        {
            if (!IsConnected)
                return new NotConnected();

            var senderId = Context.User.userId;
            var message = new RealtimeMessage(payloadType, payload, senderId, receiverId);
            return SendMessage(message);
        }

        private OneOf<Success, NotConnected> SendMessage(RealtimeMessage message)
        {
            if (!IsConnected)
                return new NotConnected();

            SendMessageInternal(message);
            // MessageSent fires after the subclass send returns; an exception there skips the
            // event.
            MessageSent?.SafeInvoke(message, _logger.Exception);

            return new Success();
        }

        protected abstract void SendMessageInternal(RealtimeMessage message);

        /// <summary>
        /// None for a null message, NotConnected when offline, No when addressed to another user,
        /// Yes when delivered to listeners.
        /// </summary>
        protected OneOf<Yes, No, None, NotConnected> ReceiveMessage(RealtimeMessage message)
        {
            if (message == null)
                return new None();

            if (!IsConnected)
                return new NotConnected();

            var userId = Context.User.userId;
            if (message.recipientId != 0
                && message.recipientId != userId)
                return new No();

            MessageReceived?.SafeInvoke(message, _logger.Exception);
            return new Yes();
        }
    }
}
