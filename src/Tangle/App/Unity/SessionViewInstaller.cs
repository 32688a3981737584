/*
 * Binds the in-session services: avatar icons, AV subscriptions, taskbar flashing, toasts, focus
 * and shortcut handling, leaving the server, and sound effects, most of them created eagerly.
 * Debug builds add several debug GUIs. Two puppet GUIs are added only when the session context
 * reports a Development environment and a particular server name. The SessionContext set through
 * Inject must be present before InstallBindings reads it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Tangle.App.Input;
using Tangle.App.OnlineUser.Normcore;
using Tangle.App.Services.AudioFX;
using Tangle.App.Streaming;
using UnityEngine.Assertions;
using Zenject;

namespace Tangle.App.Unity
{
    public class SessionViewInstaller : MonoInstaller
    {
        [SerializeField] private AvatarIcons avatarIcons;

        SessionContext _sessionContext;

        [Inject]
        public void Inject(SessionContext sessionContext)
        {
            _sessionContext = sessionContext;
        }
        
        [SuppressMessage("JalroLix.TracelessShutdown", "TS002:Implement IDisposable",
            Justification = "Bound asSingle, ContainerDisposition will dispose.")]
        public override void InstallBindings()
        {
            Assert.IsNotNull(avatarIcons);
            Container.BindInterfacesTo<AvatarIcons>().FromInstance(avatarIcons);

            // NonLazy makes the container build these at startup, so they exist even when nothing
            // resolves them.
            Container.BindInterfacesTo<AVSubscriptionManager>().AsSingle().NonLazy();
            Container.BindInterfacesTo<TaskbarFlash.TaskbarFlasher>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<SessionEventToaster>().AsSingle().NonLazy();
            // Lazy and bound by concrete type only, so it is built on its first resolve.
            Container.Bind<SessionFocusable>().AsSingle();
            Container.BindInterfacesTo<SessionShortcutHandler>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<LeaveServerHandler>().AsSingle().NonLazy();
            
            Container.BindInterfacesTo<CursorAudio>().AsSingle().NonLazy();
            Container.BindInterfacesTo<KnockAudio>().AsSingle().NonLazy();
            Container.BindInterfacesTo<RoomAudio>().AsSingle().NonLazy();
            Container.BindInterfacesTo<MessagingAudio>().AsSingle().NonLazy();
            Container.BindInterfacesTo<UserPanelAudio>().AsSingle().NonLazy();


            // Debug
            if (Debug.isDebugBuild)
            {
                // Both conditions must hold; on any other environment or server name the puppet
                // GUIs stay unbound. PuppetInspectorDebugGUI, unlike the rest, is lazy.
                if (_sessionContext.TangleEnvironmentSettings.EnvironmentType == EnvironmentType.Development &&
                    _sessionContext.ServerInfo.name == "aj")
                {
                    Container.BindInterfacesAndSelfTo<PuppetDebugGUI>().AsSingle().NonLazy();
                    Container.BindInterfacesAndSelfTo<PuppetInspectorDebugGUI>().AsSingle();
                }

                Container.BindInterfacesAndSelfTo<ScreenDebugGUI>().AsSingle().NonLazy();
                Container.BindInterfacesAndSelfTo<ViewportDebugGUI>().AsSingle().NonLazy();
                Container.BindInterfacesAndSelfTo<SessionAvatarDebugGUI>().AsSingle().NonLazy();
                Container.BindInterfacesAndSelfTo<AvatarReactionDebugGUI>().AsSingle().NonLazy();
            }
        }
    }
}
