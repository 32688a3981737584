/*
 * Registers the app and preferences analytics singletons, created eagerly at startup; AppAnalytics
 * receives whether the app runs in the Unity editor.
 */
using Tangle.AnalyticsProvider;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class AppAnalyticsInstaller : Installer
    {
		public override void InstallBindings()
		{
			Container.BindInterfacesTo<AppAnalytics>().AsSingle().WithArguments(Application.isEditor).NonLazy();
            Container.BindInterfacesTo<PreferencesAnalytics>().AsSingle().NonLazy();
        }
    }
}
