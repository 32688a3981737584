/*
 * Binds a factory that creates each SmartUrlInputField by instantiating the assigned prefab.
 */
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class SmartUrlFactoryInstaller : MonoInstaller
	{
		public SmartUrlInputField smartUrlInputFieldPrefab;

		public override void InstallBindings()
		{
			Container.BindFactory<SmartUrlInputField, SmartUrlInputField.Factory>()
					 .FromComponentInNewPrefab(smartUrlInputFieldPrefab);
		}
	}
}
