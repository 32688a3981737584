/*
 * Session service that transmits member profile change notices built from change args, and raises
 * an event when an alert arrives.
 */
using System;
using Tangle.Messaging;

namespace Tangle.PersistentData
{
    public interface IMemberProfileAlertProvider : ISessionService
    {
        event Action<IMemberProfileAlertProvider, MemberProfileAlert> MemberProfileAlertReceived;

        void TransmitMemberProfileAlert(MemberProfilesChangedEventArgs changedArgs);
    }
}
