using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalroLix.AbsurdServer;
using OneOf;

namespace Tangle
{
    /// <summary>
    /// What the user may do on the server whose membership is current (set when a server is
    /// chosen): pro features, and upgrading the server.
    /// </summary>
    public interface IFeatureSet
    {
        Membership? CurrentMembership { get; }

        event Action<IFeatureSet, bool> ProPrivilegeChanged;
        event Action<IFeatureSet, bool> UpgradePrivilegeChanged;
        event Action<IFeatureSet, Membership?> MembershipChanged;

        bool HasProPrivileges();
        bool HasUpgradePrivileges();

        UniTask SetCurrentMembership(User user, Membership membership, CancellationToken cancellationToken);
        void ClearCurrentMembership();

        OneOf<string, NoMembership, NotOwnerOrAdmin> GetServerAdminUrlForCurrentMembership();
    }
}
