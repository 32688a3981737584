/*
 * Binds the services needed before the main installers run: Sentry error tracking, a logger
 * wrapper, the link loader, remote configuration and the pre-loader.
 */
using Tangle.App.Telemetry;
using Zenject;

namespace Tangle.App.Unity {
    public class TanglePreInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {

            Container.BindInterfacesAndSelfTo<SentryErrorTracker>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<UnityLoggerWrapper>().AsSingle();

            // Passing true makes Zenject also search inactive GameObjects for the LinkLoader.
            Container.Bind<LinkLoader>().FromComponentInHierarchy(true).AsSingle();

            Container.BindInterfacesTo<UnityRemoteConfiguration>().AsSingle();
            Container.BindInterfacesTo<AppPreLoader>().AsSingle().NonLazy();
        }
    }
}
