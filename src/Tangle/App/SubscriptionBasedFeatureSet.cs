/*
 * Decides pro and upgrade privileges from the user's current server membership and the
 * subscription found for it. SetCurrentMembership looks the subscription up asynchronously, stores
 * membership and subscription with their set flags, and raises membership and pro-privilege
 * events; ClearCurrentMembership resets the flags and raises the same events with empty values.
 * The flags, not the stored structs, decide whether a membership counts, and the privilege checks
 * and admin URL lookup read that shared state.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using OneOf;
using OneOf.Types;

namespace Tangle.App
{
    /// <summary>
    /// Pro privileges may only be given to verified subscribers.
    /// </summary>
    public class SubscriptionBasedFeatureSet : IFeatureSet
    {
        // ideally we would just subscribe to user.CurrentMembership, but that can't be null,
        // and sometimes we need to explicitly know there isn't a current membership
        private bool _membershipSet = false;
        /// <summary>
        /// True only after a successful subscription lookup; the failure path keeps _membershipSet
        /// true but clears this flag.
        /// </summary>
        private bool _subscriptionSet = false;
        private Membership _currentMembership;
        private Subscription _currentSubscription;

        private readonly ITangleBackendProvider _backendProvider;
        private readonly ITangleLogger _logger;
        private readonly TangleEnvironmentSettings _environment;
        
        /// <summary>
        /// Null until a membership is set; after a failed subscription lookup it is the default
        /// membership value rather than null.
        /// </summary>
        public Membership? CurrentMembership => _membershipSet ? _currentMembership : (Membership?) null;
        
        public event Action<IFeatureSet, bool> ProPrivilegeChanged;
        public event Action<IFeatureSet, bool> UpgradePrivilegeChanged;
        public event Action<IFeatureSet, Membership?> MembershipChanged;

        public SubscriptionBasedFeatureSet(ITangleBackendProvider backendProvider, ITangleLogger logger, TangleEnvironmentSettings environment)
        {
            _backendProvider = backendProvider;
            _logger = logger;
            _environment = environment;
        }

        ///<inheritdoc/>
        public bool HasProPrivileges()
        {
            if (!_membershipSet)
                return false;
            
            // Pro needs one of two remote statuses; after a failed lookup the subscription is the
            // default value, so the result depends on whether that default equals either status.
            return (_currentSubscription.remoteStatus == SubscriptionRemoteStatus.ARGHYLE_MEMBERSHIP ||
                    _currentSubscription.remoteStatus == SubscriptionRemoteStatus.VALID);
        }

        ///<inheritdoc/>
        public bool HasUpgradePrivileges() => _membershipSet && _currentMembership.type == MembershipType.SERVER_OWNER;

        ///<inheritdoc/>
        public async UniTask SetCurrentMembership(User user, Membership membership,
            CancellationToken cancellationToken)
        {
            // The lookup completes before any field changes, so the previous state stays visible
            // while it is awaited.
            var membershipsAttribution = new MembershipsAttribution(user, _backendProvider);
            
            OneOf<Subscription, JalroLix.AbsurdServer.ErrorCode> subscription =
                await membershipsAttribution.GetSubscriptionForMembership(
                    new MembershipService.Info(membership), cancellationToken);

            subscription.Switch(
                subscription1 =>
                {
                    _currentMembership = membership;
                    _membershipSet = true;

                    _currentSubscription = subscription1;
                    _subscriptionSet = true;
                    
                    MembershipChanged?.Invoke(this, _currentMembership);
                },
                
                error =>
                {
                    // A failed lookup still marks a membership as set, with default values, so
                    // CurrentMembership becomes non-null while the event reports null.
                    _currentMembership = default;
                    _membershipSet = true;

                    _currentSubscription = default;
                    _subscriptionSet = false;
                    
                    MembershipChanged?.Invoke(this, null);
                });
            // Raised after the membership event on both outcomes, carrying the privilege
            // recomputed from the newly stored state.
            ProPrivilegeChanged?.Invoke(this, HasProPrivileges());
        }

        public void ClearCurrentMembership()
        {
            // The stored membership and subscription are left in place; the cleared flags alone
            // make them ignored.
            _membershipSet = false;
            _subscriptionSet = false;
            MembershipChanged?.Invoke(this, null);
            ProPrivilegeChanged?.Invoke(this, false);
        }

        ///<inheritdoc/>
        public OneOf<string, NoMembership, NotOwnerOrAdmin> GetServerAdminUrlForCurrentMembership()
        {
            // Only owners and admins get a URL string; otherwise the result is NoMembership or
            // NotOwnerOrAdmin.
            if (!CurrentMembership.HasValue)
                return new NoMembership();
            
            var membership = CurrentMembership.Value;
            if (membership.type != MembershipType.SERVER_OWNER &&
                membership.type != MembershipType.SERVER_ADMIN)
                return new NotOwnerOrAdmin();

            uint serverId = membership.serverId;

            // Each listed environment builds its URL from the membership's server ID, e.g. server
            // 42 gives a path ending in /server/42.
            switch (_environment.EnvironmentType)
            {
                case EnvironmentType.Production:
                    return $"https://dev-admin.portal.example/server/{serverId}"; 

                case EnvironmentType.Stage:
                    return $"https://dev-admin.portal.example/server/{serverId}";

                case EnvironmentType.Development:
                    return $"https://dev-admin.portal.example/server/{serverId}"; 
            }

            // An environment type not handled above is logged and treated as having no membership.
            _logger.Error($"Cannot get membership upgrade url for unsupported environment type {_environment.EnvironmentType}. " +
                          "Continuing as if there is not a current membership.");
            return new NoMembership();
        }
    }
}
