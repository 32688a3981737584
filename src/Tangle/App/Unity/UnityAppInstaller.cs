/*
 * Binds the app-level services and installs the input, preferences, tracking and AV sub-installers
 * into the same container, so their bindings share one scope.
 */
using Tangle.App.Update;
using Tangle.App.Unity.Localization;
using UnityEngine;
using Zenject;
using AppVersion = Tangle.AppVersion;

namespace Tangle.App.Unity {
    public class UnityAppInstaller : Installer
    {
        public override void InstallBindings()
        {
            // FromMethod defers parsing Application.version until AppVersion is first resolved,
            // and AsSingle reuses that single parsed value afterwards.
            Container.Bind<AppVersion>().FromMethod(()=>AppVersion.FromString(Application.version, true)).AsSingle();
            
            Container.BindInterfacesTo<UnityLocalizationProvider>().AsSingle();
            Container.BindInterfacesTo<UnityUrlOpener>().AsSingle();
            Container.Install<InputInstaller>();
            Container.Install<PreferencesInstaller>();
            Container.Install<TrackingInstaller>();
            Container.Install<AVInstaller>();
            Container.BindInterfacesTo<AlwaysProFeatureSet>().AsSingle();
            Container.BindInterfacesAndSelfTo<TangleApp>().AsSingle();
            
            Container.BindInterfacesAndSelfTo<TangleUpdater>().AsSingle();
        }
    }
}
