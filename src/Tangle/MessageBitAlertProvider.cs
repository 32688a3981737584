/*
 * Carries bit alerts over the realtime message provider. Outgoing alerts are serialized to JSON
 * with Newtonsoft and sent to everyone else. Incoming messages of the BitAlert type are
 * deserialized and passed to ReceiveMessage. The subscription to the provider's MessageReceived
 * lasts from PrepareInternal until DisconnectInternal.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OneOf;
using OneOf.Types;
using Tangle.Messaging;

namespace Tangle
{
    public class MessageBitAlertProvider : AbstractBitAlertProvider
    {
        private const RealtimeMessageType MessageType = RealtimeMessageType.BitAlert;
        private readonly ITangleLogger _tangleLogger;
        private readonly Tangle.Messaging.IMessageProvider _messageProvider;

        /// <summary>
        /// Sends and receives bit alerts as JSON through our current messaging system
        /// </summary>
        /// <param name="messageProvider">Our current message provider that sends messages to other people in the room</param>
        public MessageBitAlertProvider(IMessageProvider messageProvider, ITangleLogger logger) : base(logger)
        {
            _tangleLogger = logger;
            _messageProvider = messageProvider;
        }

        protected override Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext,
            CancellationToken cancellationToken)
        {
            // This override does not call the base PrepareInternal. It only subscribes and reports
            // success.
            _messageProvider.MessageReceived += HandleMessageProviderOnMessageReceived;
            return Task.FromResult<ServiceConnectionResult>(new Success());
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            _messageProvider.MessageReceived -= HandleMessageProviderOnMessageReceived;
            return Task.CompletedTask;
        }

        public override OneOf<Success, NotConnected> TransmitBitAlert(BitAlertMessage bitAlert)
        {
            string serializedMessage = JsonConvert.SerializeObject(bitAlert);
            OneOf<Success, NotConnected> messageResponse =
                _messageProvider.SendMessageToEveryoneElse(RealtimeMessageType.BitAlert, serializedMessage);
            // The transmitted event fires only on a successful send. NotConnected is returned
            // without raising it.
            if (messageResponse.TryPickT0(out Success _, out NotConnected _))
                SendBitAlertTransmittedEvent(bitAlert);
            return messageResponse;
        }

        private void HandleMessageProviderOnMessageReceived(RealtimeMessage message)
        {
            // The provider is shared, so messages with any other payload type are ignored here.
            if (message.payloadType != RealtimeMessageType.BitAlert)
                return;
            BitAlertMessage bitAlert;
            try 
            {
                // A JSON literal null deserializes to a null BitAlertMessage, and that null still
                // reaches ReceiveMessage.
                bitAlert = JsonConvert.DeserializeObject<BitAlertMessage>(message.payload);
            }
            catch (JsonReaderException e)
            {
                _tangleLogger.Error("BitAlert received but payload JSON is malformed: " + e);
                return;
            }
            //Null Guard
            catch (System.ArgumentNullException e)
            {
                // Newtonsoft throws ArgumentNullException when the payload string itself is null.
                // The method then logs the error and returns without raising anything.
                _tangleLogger.Error("BitAlert received but payload JSON is null: " + e);
                return;
            }
            ReceiveMessage(bitAlert);
        }
    }
}
