/*
 * Every user gets pro privileges, while the current server membership decides upgrade privileges
 * and the admin URL. SetCurrentMembership stores the membership, raises MembershipChanged and then
 * UpgradePrivilegeChanged. ClearCurrentMembership marks the membership unset and raises the same
 * pair with null and false. Upgrade privileges and the admin URL both need a set membership whose
 * type is server owner or server admin.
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
    /// Any user is assigned pro privileges.
    /// </summary>
    public class AlwaysProFeatureSet : IFeatureSet
    {
        // ideally we would just subscribe to user.CurrentMembership, but that can't be null,
        // and sometimes we need to explicitly know there isn't a current membership
        private bool _membershipSet = false;
        /// <summary>
        /// Meaningful only while _membershipSet is true; clearing leaves the old value here and
        /// only flips the flag.
        /// </summary>
        private Membership _currentMembership;

        /// <summary>
        /// Null until SetCurrentMembership has run once; after that it is always the stored value.
        /// </summary>
        public Membership? CurrentMembership => _membershipSet ? _currentMembership : (Membership?) null;
        
        public event Action<IFeatureSet, bool> ProPrivilegeChanged;
        public event Action<IFeatureSet, bool> UpgradePrivilegeChanged;
        public event Action<IFeatureSet, Membership?> MembershipChanged;

        private readonly ITangleLogger _logger;
        private readonly TangleEnvironmentSettings _environment;
        
        public AlwaysProFeatureSet(ITangleLogger logger, TangleEnvironmentSettings environment)
        {
            _logger = logger;
            _environment = environment;
        }

        ///<inheritdoc/>
        public bool HasProPrivileges() => true;
        
        ///<inheritdoc/>
        public bool HasUpgradePrivileges() => _membershipSet && ( 
            _currentMembership.type == MembershipType.SERVER_OWNER ||
            _currentMembership.type == MembershipType.SERVER_ADMIN);
        

        ///<inheritdoc/>
        public async UniTask SetCurrentMembership(User user, Membership membership,
            CancellationToken cancellationToken)
        {
            _currentMembership = membership;
            _membershipSet = true;
            // The flag is set before this event, so a listener that reads CurrentMembership sees
            // the new value.
            MembershipChanged?.Invoke(this, _currentMembership);
            // Computed after storing, so an owner or admin membership reports true and any other
            // type reports false.
            UpgradePrivilegeChanged?.Invoke(this, HasUpgradePrivileges());
        }

        public void ClearCurrentMembership()
        {
            // Once this flag is false, CurrentMembership returns null and HasUpgradePrivileges
            // returns false, even though the old value is still stored.
            _membershipSet = false;
            MembershipChanged?.Invoke(this, null);
            UpgradePrivilegeChanged?.Invoke(this, false);
        }

        ///<inheritdoc/>
        public OneOf<string, NoMembership, NotOwnerOrAdmin> GetServerAdminUrlForCurrentMembership()
        {
            // An unset membership returns NoMembership before its type is checked.
            if (!CurrentMembership.HasValue)
                return new NoMembership();
            
            var membership = CurrentMembership.Value;
            if (membership.type != MembershipType.SERVER_OWNER &&
                membership.type != MembershipType.SERVER_ADMIN)
                return new NotOwnerOrAdmin();

            // The server id becomes the last path segment of the URL, so server 42 ends in
            // "/server/42".
            uint serverId = membership.serverId;

            switch (_environment.EnvironmentType)
            {
                case EnvironmentType.Production:
                    return $"https://dev-admin.portal.example/server/{serverId}";

                case EnvironmentType.Stage:
                    return $"https://dev-admin.portal.example/server/{serverId}";

                case EnvironmentType.Development:
                    return $"https://dev-app.portal.example/server/{serverId}";
            }

            // An environment type with no case falls through to here and gives the same result as
            // having no membership.
            _logger.Error($"Cannot get membership upgrade url for unsupported environment type {_environment.EnvironmentType}. " +
                          "Continuing as if there is not a current membership.");
            return new NoMembership();
        }
    }
}
