/*
 * Tracks one analytics event per message sent through the messaging provider, tagged with the
 * payload type's name; the subscription lasts from construction until Dispose.
 */
using System;
using Tangle.Messaging;

namespace Tangle.AnalyticsProvider
{
    public class MessagingAnalytics : IDisposable
    {
        private readonly IMessageProvider _messaging;
        private readonly IAnalyticsProvider _analytics;

        public MessagingAnalytics(IMessageProvider messaging, IAnalyticsProvider analytics)
        {
            _messaging = messaging;
            _analytics = analytics;
			
            _messaging.MessageSent += OnMessageSent;
        }

        public void Dispose()
        {
            _messaging.MessageSent -= OnMessageSent;
        }
        
        private void OnMessageSent(RealtimeMessage message)
        {
            // Ping payloads return here, so they never produce an event.
            if (message.payloadType == RealtimeMessageType.USER_PANEL_PING)
                return;
			
            _analytics.Track(TrackedEvent.RealtimeMessage, "type", message.payloadType.ToString());
        }
    }
}
