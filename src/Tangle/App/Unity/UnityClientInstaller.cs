/*
 * Binds the client layer. It installs the session installer, then binds agreement signing, the
 * version check, the Client and its authorization enforcer, and creates the enforcer eagerly.
 */
using Zenject;

namespace Tangle.App.Unity {
    public class UnityClientInstaller : Installer
    {
        private readonly TangleEnvironmentSettings _environmentSettings;

        /// <summary>
        /// Zenject supplies the TangleEnvironmentSettings instance bound earlier by
        /// TangleInstaller.
        /// </summary>
        public UnityClientInstaller(TangleEnvironmentSettings environmentSettings)
        {
            _environmentSettings = environmentSettings;
        }
        
        public override void InstallBindings() {
            Container.Install<UnitySessionInstaller>();
            Container.BindInterfacesTo<AgreementSigningService>().AsSingle();
            Container.BindInterfacesTo<AlwaysUpToDateVersionCheck>().AsSingle();
            Container.BindInterfacesAndSelfTo<Client>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientAuthorizationEnforcer>().AsSingle().NonLazy();
        }
    }
}
