/*
 * Wires the world scene: the entity group, entity system and background, one bit entity factory
 * per entity kind, the FX handler and the four scene factories. Each scene reference is asserted
 * non-null before it is bound. The prefabs are checked inside BitEntityFactoryInstaller instead.
 */
using Tangle.App.Unity.Entities;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;
using UnityEngine.Serialization;

namespace Tangle.App.Unity
{
    public class WorldInstaller : MonoInstaller
    {
        [SerializeField] private EntitySystem entitySystem;
        [SerializeField] private Transform entityContainer;
        [SerializeField] private StickyEntity stickyEntityPrefab;
        [SerializeField] private RoomEntity roomEntityPrefab;
        [SerializeField] private ImageEntity imageEntityPrefab;
        [SerializeField] private SmartUrlEntity smartUrlEntityPrefab;
        
        [Space]
        [SerializeField] private Transform fxContainer;

        /// <summary>
        /// Lets values saved under the serialized name livableSpace load into this field.
        /// </summary>
        [FormerlySerializedAs("livableSpace")]
        [SerializeField] private WorldBackground worldBackground;
        [Space]
        [SerializeField] private StickyFactory stickyFactory;
        [SerializeField] private RoomFactory roomFactory;
        [SerializeField] private ImageFactory imageFactory;
        [SerializeField] private SmartUrlFactory smartUrlFactory;

        public override void InstallBindings()
        {
            Assert.IsNotNull(entityContainer);
            // WhenInjectedInto limits this Transform to EntityGroup, so it cannot be confused with
            // fxContainer, which is limited to FXHandler in the same way.
            Container.BindInstance(entityContainer).WhenInjectedInto<EntityGroup>();
            Container.BindInterfacesAndSelfTo<EntityGroup>().AsSingle();

            Assert.IsNotNull(entitySystem);
            Container.BindInstance(entitySystem);

            // Each call binds a BitEntityFactory for one bit model, built from the matching
            // prefab.
            BitEntityFactoryInstaller<StickyEntity, StickyBitModel>.Install(Container, stickyEntityPrefab);
            BitEntityFactoryInstaller<RoomEntity, RoomBitModel>.Install(Container, roomEntityPrefab);
            BitEntityFactoryInstaller<ImageEntity, ImageBitModel>.Install(Container, imageEntityPrefab);
            BitEntityFactoryInstaller<SmartUrlEntity, SmartUrlBitModel>.Install(Container, smartUrlEntityPrefab);

            Assert.IsNotNull(worldBackground);
            Container.BindInterfacesTo<WorldBackground>().FromInstance(worldBackground);

            Assert.IsNotNull(fxContainer);
            Container.BindInstance(fxContainer).WhenInjectedInto<FXHandler>();
            Container.BindInterfacesTo<FXHandler>().AsSingle();

            Assert.IsNotNull(stickyFactory);
            // The scene factories are bound by concrete type only.
            Container.BindInstance(stickyFactory);

            Assert.IsNotNull(roomFactory);
            Container.BindInstance(roomFactory);

            Assert.IsNotNull(imageFactory);
            Container.BindInstance(imageFactory);

            Assert.IsNotNull(smartUrlFactory);
            Container.BindInstance(smartUrlFactory);
        }
    }
}
