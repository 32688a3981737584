/*
 * Base for alert services: subclasses transmit profile changes and call SendReceivedEvent to raise
 * MemberProfileAlertReceived with themselves as sender.
 */
using System;
using Tangle.Messaging;

namespace Tangle.PersistentData
{
    public abstract class AbstractMemberProfileAlertProvider : SessionService, IMemberProfileAlertProvider
    {
        protected AbstractMemberProfileAlertProvider(ITangleLogger logger) : base(logger)
        {
        }

        public event Action<IMemberProfileAlertProvider, Tangle.Messaging.MemberProfileAlert> MemberProfileAlertReceived;

        protected void SendReceivedEvent(Tangle.Messaging.MemberProfileAlert alert) {
            // With no subscribers the alert is dropped.
            MemberProfileAlertReceived?.Invoke(this, alert);
        }
        
        public abstract void TransmitMemberProfileAlert(MemberProfilesChangedEventArgs changedArgs);
    }
}
