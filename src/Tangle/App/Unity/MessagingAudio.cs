/*
 * Plays the airhorn effect whenever a realtime message of the airhorn type arrives. The handler is
 * attached in the constructor and removed in Dispose.
 */
using System;
using Newtonsoft.Json;
using Tangle.App.Services.AudioFX;
using Tangle.Messaging;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Sounds the airhorn any user sends, at the place it was sent from.
    /// </summary>
    public class MessagingAudio : IDisposable
    {
        private readonly IMessageProvider _messages;
        private readonly IAudioFXService _fx;

        public MessagingAudio(IMessageProvider messages, IAudioFXService fx)
        {
            _messages = messages;
            _fx = fx;
            _messages.MessageReceived += OnMessageReceived;
        }

        public void Dispose() => _messages.MessageReceived -= OnMessageReceived;

        private void OnMessageReceived(RealtimeMessage message)
        {
            if (message.payloadType != RealtimeMessageType.Airhorn) return;
            // The payload is JSON read as VFXData. Only its Position is used, as the sound's
            // location, at volume 1.
            _fx.Play(AudioKey.AIRHORN, JsonConvert.DeserializeObject<VFXData>(message.payload).Position, 1f);
        }
    }
}
