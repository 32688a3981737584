/*
 * Binds ClientAnalytics as an eagerly created singleton, reachable only through its interfaces.
 */
using Tangle.AnalyticsProvider;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class ClientAnalyticsInstaller : Installer
    {
		public override void InstallBindings()
		{
			Container.BindInterfacesTo<ClientAnalytics>().AsSingle().NonLazy();
		}
    }
}
