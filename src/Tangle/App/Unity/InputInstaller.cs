/*
 * Binds the Unity input system and focus manager as single instances, resolvable only through
 * their interfaces, not their concrete types.
 */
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
			Container.BindInterfacesTo<UnityInputSystem>().AsSingle();

			Container.BindInterfacesTo<FocusManager>().AsSingle();
		}
	}
}
