/*
 * One asynchronous, cancellable step that saves a member's profile for the given server.
 */
#nullable enable
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;

namespace Tangle.PersistentData
{
    public interface IMembershipProfileSaveHandler
    {
        Task Save(Server serverInfo, MembershipProfile<MemberProfileData> membershipProfile, CancellationToken cancellationToken);
    }
}
