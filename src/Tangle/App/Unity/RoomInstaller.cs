/*
 * Binds one room's dependencies: its name UI, a design-system colour derived from the room bit's
 * colour and a style, and an ISelectable taken from the resolved RoomEntity.
 */
using JalroLix.AbsurdServer;
using JalroLix.Style;
using Tangle.App.Unity.Entities;
using Tangle.UI;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;
// ReSharper disable InconsistentNaming

namespace Tangle.App.Unity
{
    public class RoomInstaller : MonoInstaller
    {
        [SerializeField] private RoomNameUI roomNameUI;
        [SerializeField] private StyleComponent designColorStyle;

        private Bit<RoomBitModel> _bit;

        [Inject]
        public void Construct(Bit<RoomBitModel> bit)
        {
            _bit = bit;
        }

        public override void InstallBindings()
        {
            // Local
            Assert.IsNotNull(roomNameUI);
            Container.BindInstance(roomNameUI);

            // The colour is read once at install time, so the bound design colour does not follow
            // later room colour changes.
            var roomColor = _bit.data.Color.AsColor();
            Container.BindInstance(DesignSystemColorUtility.GetDesignColor(roomColor, designColorStyle.Style));
            Container.Bind<ISelectable>().FromResolveGetter<RoomEntity>(room => room.Selectable);
        }
    }
}
