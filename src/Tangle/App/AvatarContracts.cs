using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using OneOf;
using Tangle.PersistentData;
using UnityEngine;

namespace Tangle.App
{
    /// <summary>The avatar editor, showing and saving one member's profile on one server.</summary>
    public interface IAvatarCustomizationUI
    {
        MembershipProfile<MemberProfileData> CurrentMembership { get; }

        event Action AvatarReset;
        event Action AvatarSaved;
        event Action AvatarRandomized;
        event Action AvatarClothingChanged;
        event Action AvatarBodyFeatureChanged;

        void Show();
        void Close();

        /// <summary>Loads another member's profile, saving the current one first when savePrevious is set.</summary>
        Task ReloadForMember(Server server, MembershipProfile<MemberProfileData> membershipProfile, bool savePrevious,
            CancellationToken cancellationToken, IMembershipProfileSaveHandler newSaveHandler = null);
    }

    public interface IAvatarIcons
    {
        OneOf<IAvatarIcon, InvalidOperationException> GetAvatarIcon(uint userId);
    }

    /// <summary>A rendered picture of a member's avatar; disposing releases the texture.</summary>
    public interface IAvatarIcon : IDisposable
    {
        RenderTexture RenderTexture { get; }
    }
}
