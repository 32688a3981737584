/*
 * Binds the viewport system and its pan, zoom and focus components from the scene, plus the
 * Viewport taken from the system.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

namespace Tangle.App.Unity
{
    public class ViewportInstaller : MonoInstaller
    {
        [SerializeField] private ViewportSystem viewportSystem;
        [SerializeField] private Pan pan;
        [SerializeField] private Zoom zoom;
        [SerializeField] private Focus focus;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<ViewportSystem>().FromInstance(viewportSystem);
            // The getter runs on first resolve and AsSingle keeps that result, so a Viewport later
            // swapped on the system is not seen by injection.
            Container.Bind<Viewport>().FromResolveGetter<ViewportSystem>(system => system.Viewport).AsSingle();
            Container.BindInterfacesAndSelfTo<Pan>().FromInstance(pan);
            Container.BindInterfacesAndSelfTo<Zoom>().FromInstance(zoom);
            Container.BindInterfacesAndSelfTo<Focus>().FromInstance(focus);
        }
    }
}
