/*
 * Provides the shared base for bit-alert providers. Subclasses implement TransmitBitAlert and call
 * SendBitAlertTransmittedEvent after a send. Incoming alerts are pushed in through ReceiveMessage
 * and raised again as BitAlertReceived. BitAlertMessage carries three uint-keyed string
 * dictionaries, one each for created, updated and deleted bit ids.
 */
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    public abstract class AbstractBitAlertProvider : SessionService, IBitAlertProvider
    {
        public event System.Action<IBitAlertProvider, BitAlertMessage> BitAlertReceived;
        public event System.Action<IBitAlertProvider, BitAlertMessage> BitAlertTransmitted;

        protected AbstractBitAlertProvider(ITangleLogger logger) : base(logger)
        {
        }

        public abstract OneOf<Success, NotConnected> TransmitBitAlert(BitAlertMessage bitAlert);

        public void ReceiveMessage(BitAlertMessage message)
        {
            // This uses a plain Invoke, so an exception from a subscriber reaches whoever called
            // ReceiveMessage. The transmitted event below goes through SafeInvoke with
            // _logger.Exception instead.
            BitAlertReceived?.Invoke(this, message);
        }

        protected void SendBitAlertTransmittedEvent(BitAlertMessage bitAlert)
        {
            BitAlertTransmitted?.SafeInvoke(this, bitAlert, _logger.Exception);
        }
    }

    public class BitAlertMessage
    {
        public System.Collections.Generic.Dictionary<uint, string> CreatedBitIds;
        public System.Collections.Generic.Dictionary<uint, string> UpdatedBitIds;
        public System.Collections.Generic.Dictionary<uint, string> DeletedBitIds;
    }
}
