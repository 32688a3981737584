/*
 * Installs bindings for a smart URL entity: every Stylable under this object, inactive ones
 * included; the injected bit's data; and a SmartUrlUI factory that SmartUrlUIFactory builds from a
 * bit and a selectable.
 */
using JalroLix.AbsurdServer;
using JalroLix.Style;
using Tangle.App.Unity.Entities;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class SmartURLEntityInstaller : MonoInstaller
	{
		private Bit<SmartUrlBitModel> _bit;

		[Inject]
		public void Construct(Bit<SmartUrlBitModel> bit)
		{
			_bit = bit;
		}

		public override void InstallBindings()
		{
			Container.Bind<Stylable>().FromComponentsInChildren(false, null, true);

			Container.BindInstance(_bit.data);

			Container.BindFactory<SmartUrlUI, Bit<SmartUrlBitModel>, ISelectable, SmartUrlUI, SmartUrlUI.Factory>()
					 .FromFactory<SmartUrlUIFactory>();
		}
	}
}
