/*
 * Binds the scene's user panel system and a factory for user panels. Each Create call instantiates
 * the panel prefab in its own sub-container, where InstallUserPanel binds the six arguments so the
 * new UserPanelUI can inject them.
 */
using JalroLix.AbsurdServer;
using Tangle.Avatar;
using Tangle.PersistentData;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class UserPanelSystemInstaller : MonoInstaller
    {
        [SerializeField] private UserPanelUISystem system;
        [SerializeField] private UserPanelUI prefab;

        public override void InstallBindings()
        {
            Container
                .BindFactory<
                    uint, IUserPanelState, ILocalUserPanelState, IAvatarState, MembershipProfile<MemberProfileData>, Transform, UserPanelUI,
                    UserPanelUI.Factory>()
                .FromSubContainerResolve().ByNewPrefabMethod(prefab, InstallUserPanel);

            UnityEngine.Assertions.Assert.IsNotNull(system);
            Container.BindInstance(system);
        }
        
        void InstallUserPanel(DiContainer container, uint id, IUserPanelState state, ILocalUserPanelState localState, IAvatarState avatarState, MembershipProfile<MemberProfileData> memberProfile, Transform parent)
        {
            container.Bind<uint>().FromInstance(id);
            container.Bind<IUserPanelState>().FromInstance(state);
            container.Bind<ILocalUserPanelState>().FromInstance(localState);
            container.Bind<IAvatarState>().FromInstance(avatarState);
            container.Bind<MembershipProfile<MemberProfileData>>().FromInstance(memberProfile);
            // Also exposes the profile's data directly; a null memberProfile throws here.
            container.BindInstance(memberProfile.data);
            container.Bind<Transform>().FromInstance(parent);

            // A panel is Local only when it shares its state object with the local state;
            // otherwise it is Remote.
            UserPanelType panel = UserPanelType.Remote;
            // The test compares references, so two distinct objects with equal contents still give
            // Remote, and a null state with a null local state gives Local.
            if (state == localState) panel = UserPanelType.Local;
            container.Bind<UserPanelType>().FromInstance(panel);

            // Takes the UserPanelUI component already on the new copy's root rather than creating
            // one.
            container.BindInterfacesAndSelfTo<UserPanelUI>().FromComponentOn(container.DefaultParent.gameObject).AsSingle();
        }
    }
}
