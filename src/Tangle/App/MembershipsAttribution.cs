/*
 * Looks up the subscription behind a user's membership. Info wraps the membership being asked
 * about. MembershipsAttribution holds the user and backend given at construction and forwards each
 * lookup to the backend using the user's auth token and the membership's server id.
 */
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using OneOf;

namespace Tangle.App
{
    public static class MembershipService
    {
        /// <summary>The membership a lookup is about.</summary>
        public readonly struct Info
        {
            public readonly Membership Membership;

            public Info(Membership membership)
            {
                Membership = membership;
            }
        }
    }

    /// <summary>Looks up what a user's memberships are attributed, such as their server's subscription.</summary>
    public class MembershipsAttribution
    {
        private readonly User _user;
        private readonly ITangleBackendProvider _backendProvider;

        public MembershipsAttribution(User user, ITangleBackendProvider backendProvider)
        {
            _user = user;
            _backendProvider = backendProvider;
        }

        /// <summary>
        /// Returns either the server's Subscription or the backend's ErrorCode, never both, and the
        /// cancellation token is passed through to the backend call.
        /// </summary>
        public Task<OneOf<Subscription, JalroLix.AbsurdServer.ErrorCode>> GetSubscriptionForMembership(MembershipService.Info membership, CancellationToken cancellationToken)
            => _backendProvider.GetSubscription(_user.authToken, membership.Membership.serverId, cancellationToken);
    }
}
