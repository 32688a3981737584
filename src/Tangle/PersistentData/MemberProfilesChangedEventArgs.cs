/*
 * Carries changed member profiles keyed by user ID with a single timestamp string. The constructor
 * stores the caller's dictionary itself, not a copy.
 */
using System.Collections.Generic;
using JalroLix.AbsurdServer;

namespace Tangle.PersistentData
{
    public class MemberProfilesChangedEventArgs
    {
        public Dictionary<uint, MembershipProfile<MemberProfileData>> UpdatedProfiles;
        public string Timestamp;

        public MemberProfilesChangedEventArgs(Dictionary<uint, MembershipProfile<MemberProfileData>> updatedProfiles, string timestamp)
        {
            UpdatedProfiles = updatedProfiles;
            Timestamp = timestamp;
        }
    }
}
