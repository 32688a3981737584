/*
 * Binds the preferences services to a JSON file whose name depends on the environment type, so
 * each environment keeps separate saved preferences.
 */
using Tangle.App.Preferences;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class PreferencesInstaller : Installer
    {
        private TangleEnvironmentSettings _tangleEnvironmentSettings;
        
        public PreferencesInstaller(TangleEnvironmentSettings tangleEnvironmentSettings)
        {
            _tangleEnvironmentSettings = tangleEnvironmentSettings;
        }
        
        public override void InstallBindings()
        {
            // Production is also the fallback for any environment type not matched below.
            var flavor = "production";
            
            switch (_tangleEnvironmentSettings.EnvironmentType)
            {
                case EnvironmentType.Production:
                    flavor = "production";
                    break;
                case EnvironmentType.Staging:
                    // Staging shares the development file, giving preferences-development.json.
                    flavor = "development";
                    break;
                case EnvironmentType.Local:
                    flavor = "local";
                    break;
            }

            var preferencesFileName = "preferences-" + flavor + ".json";
            
            // JsonPreferences receives the persistent data path, the file name and the app version
            // as constructor arguments.
            Container.BindInterfacesTo<JsonPreferences>().AsSingle()
                .WithArguments(Application.persistentDataPath, preferencesFileName, Application.version);
            
            
            Container.BindInterfacesTo<PreferencesProvider>().AsSingle();

            // NonLazy creates it when the container is built, so it exists even though nothing
            // asks for it.
            Container.BindInterfacesTo<ClearSavedCredentialsOnLogout>().AsSingle().NonLazy();
        }
    }
}
