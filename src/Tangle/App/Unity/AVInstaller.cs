/*
 * Chooses the audio/video engine at container setup from the remote configuration's "av" service
 * entry. It binds that engine and its video, playback and recording device suppliers as
 * singletons. Construct must run before InstallBindings, since the choice reads _config.
 * DeviceManager is bound afterwards whichever engine is picked, so it resolves against the
 * suppliers of that one engine.
 */
using Tangle.App.DeviceManagement;
using Tangle.App.DeviceManagement.Agora;
using Tangle.App.DeviceManagement.Tencent;
using Tangle.App.Streaming.Tencent;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
	public class AVInstaller : Installer
	{
		IRemoteConfiguration _config;
		ITangleLogger _logger;

		[Inject]
		public void Construct(IRemoteConfiguration config, ITangleLogger logger)
		{
			_config = config;
			_logger = logger;
		}

		public override void InstallBindings()
		{
			// Bind the AV Implementation (Agora vs Tencent)
            string version;
            // Stays false when the key is absent or its value is not recognized; either case falls
            // through to the Agora binding below, so exactly one engine is always bound.
            bool any_match = false;
            // Try to get the preferred service
            if (_config.AppAttributes.ServicesConfig.TryGetValue("av", out version))
            {
                // The match is exact and case-sensitive, so "Agora" logs an error and then ends up
                // on Agora through the fallback.
                switch (version)
                {
                    case "agora":
                        BindAgora();
                        any_match = true;
                        break;
                    case "tencent":
                        BindTencent();
                        any_match = true;
                        break;
                    default:
                        _logger.Error("Unexpected av service specified: " + version);
                        break;
                }
            }
            // Default to agora if there's no AV specified or version isn't matches
            if (!any_match)
            {
                BindAgora();
            }

			Container.Bind<Tangle.App.DeviceManagement.DeviceManager>().AsSingle();
		}

		private void BindAgora()
		{
			Container.BindInterfacesAndSelfTo<Tangle.App.Streaming.Agora.AgoraEngineInstance>().AsSingle();
			Container.BindInterfacesTo<AgoraVideoDeviceSupplier>().AsSingle();
			Container.BindInterfacesTo<AgoraAudioPlaybackDeviceSupplier>().AsSingle();
			Container.BindInterfacesTo<AgoraAudioRecordingDeviceSupplier>().AsSingle();
		}

	  [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "EngineInstance object is disposed by whatever is using it, not by us.")]
		private void BindTencent()
		{
			// BindInterfacesAndSelfTo lets consumers resolve the engine by its concrete type and
			// by any interface it implements, while the suppliers are reachable only through their
			// interfaces.
			Container.BindInterfacesAndSelfTo<TencentEngineInstance>().AsSingle();
			Container.BindInterfacesTo<TencentVideoDeviceSupplier>().AsSingle();
			Container.BindInterfacesTo<TencentAudioPlaybackDeviceSupplier>().AsSingle();
			Container.BindInterfacesTo<TencentAudioRecordingDeviceSupplier>().AsSingle();
		}
	}
}
