/*
 * Zenject factory that instantiates a SmartUrlUI prefab and supplies the given bit and selectable
 * as explicit injection arguments.
 */
using JalroLix.AbsurdServer;
using Tangle.App.Unity.Entities;
using Zenject;

namespace Tangle.App.Unity
{
    public class SmartUrlUIFactory : IFactory<SmartUrlUI, Bit<SmartUrlBitModel>, ISelectable, SmartUrlUI>
    {
        [Inject] readonly DiContainer _container;

        public SmartUrlUI Create(SmartUrlUI prefab, Bit<SmartUrlBitModel> bit, ISelectable selectable)
        {
            // The bit and selectable are injected only into the SmartUrlUI component found on the
            // new prefab instance.
            var result = _container.InstantiatePrefabForComponentExplicit<SmartUrlUI>( prefab,
                InjectUtil.CreateArgListExplicit(
                    bit,
                    selectable
                    ));

            return result;
        }
    }
}
