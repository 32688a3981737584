/*
 * Registers the session-related analytics services as singletons bound only to their interfaces.
 * NonLazy makes Zenject create each one when the container is built, even if nothing depends on
 * it.
 */
using Tangle.AnalyticsProvider;
using Zenject;

namespace Tangle.App.Unity {
    public class SessionAnalyticsInstaller : Installer
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesTo<SessionAnalytics>().AsSingle().NonLazy();
            Container.BindInterfacesTo<UserPanelAnalytics>().AsSingle().NonLazy();
            Container.BindInterfacesTo<RoomOperationsAnalytics>().AsSingle().NonLazy();
            Container.BindInterfacesTo<MessagingAnalytics>().AsSingle().NonLazy();
            Container.BindInterfacesTo<PersistentDataAnalytics>().AsSingle().NonLazy();
        }
    }
}
