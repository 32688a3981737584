/*
 * Relays member profile alerts over the realtime message channel. Between prepare and disconnect
 * it listens to the message provider, keeps only member profile alert messages, parses their JSON
 * payload and forwards the alert through SendReceivedEvent. TransmitMemberProfileAlert reduces the
 * changed profiles to a map from user ID to updatedAt and sends that map as JSON to every other
 * participant.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OneOf;
using OneOf.Types;
using Tangle.Messaging;

namespace Tangle.PersistentData
{
    public class MessageMemberProfileAlertProvider : AbstractMemberProfileAlertProvider
    {
        private const RealtimeMessageType MessageType = RealtimeMessageType.MemberProfileAlert;
        
        private readonly IMessageProvider _messageProvider;

        public MessageMemberProfileAlertProvider(IMessageProvider messageProvider, ITangleLogger logger) : base(logger)
        {
            _messageProvider = messageProvider;
        }

        protected override Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            _messageProvider.MessageReceived += HandleMessageProviderOnMessageReceived;
            // The cast is needed because Task<T> is invariant, so Task.FromResult must be built as
            // a Task<ServiceConnectionResult>.
            return Task.FromResult((ServiceConnectionResult)new Success());
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Unsubscribing here matches the subscription made in prepare, so a later prepare does
            // not attach a second handler.
            _messageProvider.MessageReceived -= HandleMessageProviderOnMessageReceived;
            return Task.CompletedTask;
        }

        public override void TransmitMemberProfileAlert(MemberProfilesChangedEventArgs args)
        {
            // Only the timestamps are sent, not the profile data, so receivers fetch the profiles
            // themselves.
            var updatedTimestamps = args.UpdatedProfiles.ToDictionary(profile => profile.Key, profile => profile.Value.updatedAt);
            var alert = new MemberProfileAlert(updatedTimestamps);
            var jsonPayload = JsonConvert.SerializeObject(alert);
            _messageProvider.SendMessageToEveryoneElse(MessageType, jsonPayload);
        }

        private void HandleMessageProviderOnMessageReceived(RealtimeMessage message)
        {
            // Other realtime message types share this channel and are ignored here.
            if (message.payloadType != MessageType) return;
            
            MemberProfileAlert alert;
            try
            {
                alert = JsonConvert.DeserializeObject<MemberProfileAlert>(message.payload);
                // A payload of the JSON literal null parses to null and is rejected here.
                if (alert == null) throw new ApplicationException("Error deserializing expected MemberProfileAlert");
            }
            catch (JsonReaderException e)
            {
                // JsonReaderException covers malformed JSON, and the message is dropped after
                // logging.
                _logger.Error($"MemberProfileAlert received but payload was malformed:\n{e}");
                return;
            }
            catch (ArgumentNullException e)
            {
                // DeserializeObject throws ArgumentNullException when the payload string itself is
                // null.
                _logger.Error($"MemberProfileAlert received but payload was null:\n{e}");
                return;
            }

            SendReceivedEvent(alert);
        }
        
    }
}
