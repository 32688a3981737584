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
            // A failed update yields null inside the directory, so this save completes without
            // throwing.
            await _memberProfileDirectory.UpdateMemberProfile(membershipProfile.userId, membershipProfile.data, cancellationToken);
        }
    }
}
