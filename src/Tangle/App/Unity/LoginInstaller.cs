/*
 * Exposes the login view, form and timeout components assigned in the scene to injection, by their
 * own types and by every interface they implement; nothing new is created.
 */
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class LoginInstaller  : MonoInstaller
    {
        [SerializeField] private LoginView loginView;
        [SerializeField] private LoginForm form;
        [SerializeField] private LoginTimeout timeout;

        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<LoginView>().FromInstance(loginView);
            Container.BindInterfacesAndSelfTo<LoginForm>().FromInstance(form);
            Container.BindInterfacesAndSelfTo<LoginTimeout>().FromInstance(timeout);
        }
    }
}
