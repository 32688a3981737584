using Tangle.App.Input;
using Tangle.App.Services.Input;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	internal class InputInstaller : Installer
	{
		public override void InstallBindings()
		{
			// NonLazy so the action set exists before the wrapper and input system below resolve
			// it.
			Container.Bind<TangleActions>().AsSingle().NonLazy();
			Container.BindInterfacesTo<UnityTangleActionsWrapper>().AsSingle();

			Container.BindInterfacesTo<UnityInputSystem>().AsSingle();

			Container.BindInterfacesTo<FocusManager>().AsSingle();
		}
	}
}
