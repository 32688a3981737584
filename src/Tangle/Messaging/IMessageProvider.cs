/*
 * Session service for realtime messages, where each message is a RealtimeMessageType tag plus a
 * string payload. A message can be sent to everyone, to everyone else, or to one receiver id.
 * Messages sent and received are raised as events. Each send reports NotConnected through its
 * returned OneOf.
 */
#nullable enable
using System;
using OneOf;
using OneOf.Types;
using Tangle.Messaging;

namespace Tangle.Messaging
{
    /// <summary>
    /// Stored as ushort, so a type value must fit in 16 bits.
    /// </summary>
    public enum RealtimeMessageType : ushort
    {
        Default,
        Confetti,
        BitAlert,
        MemberProfileAlert,
        KnockRequest,
        KnockResponse,
        Heart,
        Airhorn,
        ServerNewcomerJoined,
        USER_PANEL_PING,
        /// <summary>
        /// Aliases share values: FXSpawn and StartConfetti equal Confetti, three names equal Heart,
        /// and StartAUDIO equals Airhorn, so a receiver cannot tell them apart by type.
        /// </summary>
        FXSpawn = Confetti,
        StartConfetti = Confetti,
        LikeHeart = Heart,
        RealtimeVFX = Heart,
        StartUserHeart = Heart,
        StartAUDIO = Airhorn,
    }

    public interface IMessageProvider : ISessionService
    {
        event Action<RealtimeMessage> MessageReceived;

        event Action<RealtimeMessage> MessageSent;

        OneOf<Success, NotConnected> SendMessageToAll(RealtimeMessageType payloadType, string payload);

        OneOf<Success, NotConnected> SendMessageToEveryoneElse(RealtimeMessageType payloadType, string payload);

        OneOf<Success, NotConnected> SendMessageTo(RealtimeMessageType payloadType, string payload, uint receiverId);
    }
}
