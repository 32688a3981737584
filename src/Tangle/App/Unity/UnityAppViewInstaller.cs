/*
 * Binds the UI components already placed in the app-view scene, then the services that drive that
 * view. Each component is looked up in the stored scene, asserted non-null and bound with
 * FromInstance, so Zenject injects the existing scene object instead of creating a new one. After
 * these come the view controller, audio, toaster and patcher logger, plus a time debug GUI in
 * debug builds. The Installer<Scene, UnityAppViewInstaller> base gives the static
 * Install(container, scene) that TangleInstaller calls.
 */
using Tangle.App.UI.Unity;
using Tangle.App.Update;
using Tangle.App.Services.AudioFX;
using Component = UnityEngine.Component;
using Tangle.App.Unity.Settings;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using Zenject;

namespace Tangle.App.Unity {
    public class UnityAppViewInstaller : Installer<Scene, UnityAppViewInstaller> 
    {

        /// <summary>
        /// This is the scene handed in by TangleInstaller, and every FindInScene lookup is made
        /// against it.
        /// </summary>
        private readonly Scene _appViewScene;

        public UnityAppViewInstaller(Scene appViewScene)
        {
            _appViewScene = appViewScene;
        }
    
        public override void InstallBindings() {
            
            // We need to get all of these components from the scene this view controller is in.
            // I've found we need to be explicit about this for GameObjects to get references to the correct assets.
            var standaloneInput = FindInScene<InputSystemUIInputModule>();
            // If the component is missing from the scene, the assertion fails in assertion-enabled
            // builds. Elsewhere a null instance would reach FromInstance.
            Assert.IsNotNull(standaloneInput);
            // BindInterfacesAndSelfTo also allows injection by the concrete type. Components bound
            // with BindInterfacesTo below can only be injected through their interfaces.
            Container.BindInterfacesAndSelfTo<InputSystemUIInputModule>().FromInstance(standaloneInput);

            var transitionUI = FindInScene<TransitionUI>();
            Assert.IsNotNull(transitionUI);
            Container.BindInterfacesTo<TransitionUI>().FromInstance(transitionUI);

            var notificationUI = FindInScene<NotificationUI>();
            Assert.IsNotNull(notificationUI);
            Container.BindInterfacesTo<NotificationUI>().FromInstance(notificationUI);

            var exitFlowPopupNotifications = FindInScene<ExitFlowPopupNotifications>();
            Assert.IsNotNull(exitFlowPopupNotifications);
            Container.BindInterfacesAndSelfTo<ExitFlowPopupNotifications>().FromInstance(exitFlowPopupNotifications);

            var contextMenuUI = FindInScene<ContextMenuUI>();
            Assert.IsNotNull(contextMenuUI);
            Container.BindInterfacesTo<ContextMenuUI>().FromInstance(contextMenuUI);

            var screenBlockerUI = FindInScene<ScreenBlockerUI>();
            Assert.IsNotNull(screenBlockerUI);
            Container.BindInterfacesTo<ScreenBlockerUI>().FromInstance(screenBlockerUI);

            var tooltipUI = FindInScene<TooltipUI>();
            Assert.IsNotNull(tooltipUI);
            Container.BindInterfacesTo<TooltipUI>().FromInstance(tooltipUI);

            var settingsMenuToggle = FindInScene<SettingsMenuToggle>();
            Assert.IsNotNull(settingsMenuToggle);
            Container.BindInterfacesAndSelfTo<SettingsMenuToggle>().FromInstance(settingsMenuToggle);

            var settingsContextMenu = FindInScene<SettingsContextMenu>();
            Assert.IsNotNull(settingsContextMenu);
            Container.BindInterfacesAndSelfTo<SettingsContextMenu>().FromInstance(settingsContextMenu);

            var settingsMenu = FindInScene<SettingsMenu>();
            Assert.IsNotNull(settingsMenu);
            Container.BindInterfacesAndSelfTo<SettingsMenu>().FromInstance(settingsMenu);

            var patcherNotifications = FindInScene<PatcherNotifications>();
            Assert.IsNotNull(patcherNotifications);
            Container.BindInterfacesAndSelfTo<PatcherNotifications>().FromInstance(patcherNotifications);

            
            Container.BindInterfacesTo<UnityAppViewController>().AsSingle();
            // Zenject runs initialize, tick and dispose for lower execution-order values first.
            // With the default of 0 elsewhere, this controller runs after unordered bindings.
            Container.BindExecutionOrder<UnityAppViewController>(10);

            Container.BindInterfacesTo<BrisafenAudioFXService>().AsSingle().NonLazy();
            Container.BindInterfacesTo<PreferenceAudio>().AsSingle().NonLazy();
            // Bind binds only the concrete AppViewControllerAudio type, not any of its interfaces.
            Container.Bind<AppViewControllerAudio>().AsSingle().NonLazy();
            


            Container.BindInterfacesTo<ClientEventToaster>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<PatcherLogger>().AsSingle().NonLazy();
            
            
            // Debug.isDebugBuild is true in the editor and in development builds, so release
            // builds never get TimeDebugGUI.
            if (Debug.isDebugBuild)
            {
                Container.BindInterfacesAndSelfTo<TimeDebugGUI>().AsSingle().NonLazy();
            }
        }

        private T FindInScene<T>() where T : Component
        {
            // Every lookup goes through FinderUtil with the stored _appViewScene rather than a
            // global search.
            return FinderUtil.FindObjectOfTypeInScene<T>(_appViewScene, true);
        }
    }
}
