/*
 * Registers, for one entity type and its bit model, a factory that turns a Bit into a new entity.
 * Each Create call instantiates the prefab in a fresh sub-container, runs InstallBitEntity there
 * and resolves the entity from it. It is installed through the static Install, with the prefab as
 * its argument.
 */
using System.Diagnostics.CodeAnalysis;
using JalroLix.AbsurdServer;
using Tangle.App.Unity.Entities;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class BitEntityFactoryInstaller<TEntity, TBitModel>: Installer<TEntity, BitEntityFactoryInstaller<TEntity, TBitModel>>
        where TEntity: BitEntity<TBitModel> where TBitModel: IBitModel
    {
        private readonly BitEntity<TBitModel> _prefab;

        
        public BitEntityFactoryInstaller(TEntity prefab)
        {
            _prefab = prefab;
        }


        public override void InstallBindings()
        {
            // Catches a prefab left unassigned before the factory binding is made.
            UnityEngine.Assertions.Assert.IsNotNull(_prefab);

            Container
                .BindFactory<
                    Bit<TBitModel>, BitEntity<TBitModel>, BitEntityFactory<TBitModel>>()
                .To<TEntity>()
                .FromSubContainerResolve()
                .ByNewPrefabMethod(_prefab, InstallBitEntity);
        }

        [SuppressMessage("ReSharper", "IdentifierTypo")]
        private void InstallBitEntity(DiContainer container, Bit<TBitModel> bit)
        {
            GameObject parentGameObject = container.DefaultParent.gameObject;

            // The bit passed to Create is bound here so the entity component, found on the new
            // copy's root, can inject it.
            container.Bind<Bit<TBitModel>>().FromInstance(bit);
            container.BindInterfacesAndSelfTo<TEntity>()
                .FromComponentOn(parentGameObject).AsSingle();

            // An installer beside the entity on the copy's root (SmartURLEntityInstaller) adds what
            // the entity itself injects, so it installs here, in the entity's own sub-container.
            foreach (var installer in parentGameObject.GetComponents<MonoInstaller>())
            {
                container.Inject(installer);
                installer.InstallBindings();
            }
        }
    }
}
