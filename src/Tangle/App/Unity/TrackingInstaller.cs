/*
 * Binds Sentry error and performance tracking as eagerly created singletons.
 */
using Tangle.App.Telemetry;
using Zenject;

namespace Tangle.App.Unity {
    public class TrackingInstaller : Installer {
        public override void InstallBindings() {
            Container.BindInterfacesAndSelfTo<SentryErrorTracker>().AsSingle().NonLazy();
            Container.BindInterfacesTo<SentryPerformanceTracker>().AsSingle().NonLazy();
        }
    }
}
