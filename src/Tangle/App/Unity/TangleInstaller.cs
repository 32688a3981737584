/*
 * Installs the root scene bindings. It builds environment settings from the remote configuration,
 * wraps the backend provider in a performance-tracked one, and then installs the app, view and
 * client installers. After that it binds the splash, the app loader, the analytics and the debug
 * inspectors and windows. InstallBindings reads the configuration and logger stored by Inject, so
 * a parent context must supply and inject them first.
 */
using Tangle.App.Analytics;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

namespace Tangle.App.Unity {
    public class TangleInstaller : MonoInstaller
    {
        [SerializeField]
        private Splash splash;

        private IRemoteConfiguration _remoteConfiguration;
        private ITangleLogger _logger;
        
        [Inject]
        public void Inject(IRemoteConfiguration config, ITangleLogger logger)
        {
            _remoteConfiguration = config;
            _logger = logger;
        }
        
        
        public override void InstallBindings()
        {
            var tangleEnvironmentSettings = TangleEnvironmentSettingsGenerator.GatherEnvironmentSettings(_remoteConfiguration, _logger);

            // This must be bound before the sub-installers run, because PreferencesInstaller,
            // UnityClientInstaller and UnitySessionInstaller take TangleEnvironmentSettings when
            // they are created.
            Container.BindInstance(tangleEnvironmentSettings).AsSingle();
            // The plain TangleBackendProvider can only be injected into
            // PerformanceTrackedTangleBackendProvider. Every other consumer of the shared
            // interfaces gets the tracked wrapper from the next binding.
            Container.BindInterfacesTo<TangleBackendProvider>().AsSingle().WhenInjectedInto<PerformanceTrackedTangleBackendProvider>();
            Container.BindInterfacesTo<PerformanceTrackedTangleBackendProvider>().AsSingle();

            Container.Install<UnityAppInstaller>();
            // Passing this component's scene limits the view installer's component lookups to the
            // scene holding this installer.
            UnityAppViewInstaller.Install(Container, gameObject.scene);
            Container.Install<UnityClientInstaller>();

            // Fails when splash has not been assigned in the inspector. Unity assertions only run
            // in builds that define UNITY_ASSERTIONS, such as the editor and development builds.
            Assert.IsNotNull(splash);
            Container.BindInstance(splash);

            Container.BindInterfacesAndSelfTo<AppLoader>().AsSingle().NonLazy();
            Container.BindInterfacesTo<MixpanelAnalytics>().AsSingle();
            Container.Install<AppAnalyticsInstaller>();
            Container.Install<SessionAnalyticsInstaller>();
            Container.Install<ClientAnalyticsInstaller>();

            Container.BindInterfacesAndSelfTo<UnityTextureCache>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ClientDebugInspector>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<HttpRequestQueueInspector>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<TextureCacheInspector>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<SessionDebugInspector>().AsSingle().NonLazy();
            
            Container.BindInterfacesAndSelfTo<FeatureSetDebugGUI>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ToastDebugWindow>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PopupDebugWindow>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PatcherNotificationsDebugWindow>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<SettingsMenuDebugWindow>().AsSingle().NonLazy();
        }
    }
}
