using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;

namespace Tangle.PersistentData
{
    /// <summary>
    /// Routes membership profile saves through the directory, so each save also updates the cache
    /// and alerts the other clients.
    /// </summary>
    public class MemberProfileDirectoryMembershipSaveHandler : IMembershipProfileSaveHandler
    {
        private readonly MemberProfileDirectory _memberProfileDirectory;

        public MemberProfileDirectoryMembershipSaveHandler(MemberProfileDirectory memberProfileDirectory)
        {
            _memberProfileDirectory = memberProfileDirectory;
        }
        
        public async Task Save(Server serverInfo, MembershipProfile<MemberProfileData> membershipProfile, CancellationToken cancellationToken)
        {
            // A failed update yields null inside the directory; the save throws then, as the
            // backend's save handler does, so callers don't take it as saved.
            if (await _memberProfileDirectory.UpdateMemberProfile(membershipProfile.userId, membershipProfile.data, cancellationToken) == null)
                throw new ApplicationException("Unable to update member profile");
        }
    }
}
