/*
 * Sets up the server selection screen: online user count, focus handling, profile saving, avatar
 * customization with its audio, and a debug GUI in development builds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Tangle.App.Input;
using Tangle.App.Services.AudioFX;
using Tangle.App.OnlineCount.Normcore;
using Tangle.PersistentData;
using UnityEngine.Assertions;
using Zenject;

namespace Tangle.App.Unity
{
    public class ServerSelectViewInstaller : MonoInstaller
    {
        [SerializeField] private AvatarCustomizationUI avatarCustomizationUI;

        [SuppressMessage("JalroLix.TracelessShutdown", "TS002:Implement IDisposable",
            Justification = "Bound asSingle, ContainerDisposition will dispose.")]
        public override void InstallBindings()
        {
            // Binding the provider also as IDisposable puts it in the container's disposal list,
            // so it is disposed when the container is torn down.
            Container.Bind<IOnlineCountProvider, IDisposable>()
                .To<NormcoreOnlineUserCountProvider>()
                .AsSingle();
            
            Container.BindInterfacesTo<ServerSelectFocusable>().AsSingle();
            Container.BindInterfacesTo<BackendMembershipProfileSaveHandler>().AsSingle().NonLazy();
            
            Assert.IsNotNull(avatarCustomizationUI);
            Container.BindInterfacesAndSelfTo<AvatarCustomizationUI>().FromInstance(avatarCustomizationUI);

            Container.BindInterfacesTo<AvatarCustomizationAudio>().AsSingle().NonLazy();

            // True in the editor and in development builds, so release players skip this GUI.
            if (Debug.isDebugBuild)
            {
                Container.BindInterfacesAndSelfTo<ServerSelectAvatarDebugGUI>().AsSingle().NonLazy();
            }
        }
    }
}
