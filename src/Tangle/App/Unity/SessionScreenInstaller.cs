/*
 * Binds the session screen's scene objects (toolbar, directory, screen share info and menu, avatar
 * customization UI) for injection, plus factories that spawn the directory's user and room rows
 * from prefabs. Several helpers are NonLazy, so they are built as soon as the container starts
 * rather than on first use. The membership save handler is lazy and is created only when something
 * asks for one of its interfaces.
 */
using UnityEngine;
using Tangle.App.Services.AudioFX;
using Tangle.PersistentData;
using UnityEngine.Assertions;
using Zenject;

namespace Tangle.App.Unity
{
    public class SessionScreenInstaller : MonoInstaller
    {
        [SerializeField] AvatarCustomizationUI avatarCustomizationUI;
        [SerializeField] NavigationToolbar navigationToolbar;
        [SerializeField] SessionDirectory sessionDirectory;
        [SerializeField] SessionDirectoryCategoryHandler sessionDirectoryCategoryHandler;
        [SerializeField] SessionDirectoryUserUI sessionDirectoryUserUIPrefab;
        [SerializeField] SessionDirectoryRoomUI sessionDirectoryRoomUIPrefab;
        [SerializeField] ScreenShareInfo screenSharingInfo;
        [SerializeField] ScreenshareMenu screenshareMenu;

        public override void InstallBindings()
        {
            Assert.IsNotNull(avatarCustomizationUI);
            
            Assert.IsNotNull(navigationToolbar);
            Container.BindInterfacesTo<NavigationToolbar>().FromInstance(navigationToolbar);
            Container.Bind<NavigationToolbarAudio>().AsSingle().NonLazy();

            // Bound under its concrete type only, unlike the toolbar, which is reachable only
            // through its interfaces.
            Container.Bind<ScreenShareInfo>().FromInstance(screenSharingInfo);

            Container.BindInstance(sessionDirectory).AsSingle();
            Container.BindInterfacesTo<SessionDirectoryCategoryHandler>().FromInstance(sessionDirectoryCategoryHandler);
            // Each Factory.Create instantiates a new copy of the prefab and returns its
            // SessionDirectoryUserUI component; the room factory below works the same way.
            Container.BindFactory<SessionDirectoryUserUI, SessionDirectoryUserUI.Factory>().FromComponentInNewPrefab(sessionDirectoryUserUIPrefab);
            Container.BindFactory<SessionDirectoryRoomUI, SessionDirectoryRoomUI.Factory>().FromComponentInNewPrefab(sessionDirectoryRoomUIPrefab);

            Container.Bind<ScreenshareMenu>().FromInstance(screenshareMenu);

            Container.BindInterfacesAndSelfTo<AvatarCustomizationUI>().FromInstance(avatarCustomizationUI);
            Container.BindInterfacesTo<AvatarCustomizationAudio>().AsSingle().NonLazy();
            
            Container.Bind<CloseAvatarCustomizationUIOnSave>().AsSingle().NonLazy();
            Container.BindInterfacesTo<SessionAvatarCustomizationUISetup>().AsSingle().NonLazy();
            Container.BindInterfacesTo<MemberProfileDirectoryMembershipSaveHandler>().AsSingle();
        }
    }
}
