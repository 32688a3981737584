/*
 * Binds the session-level services. It picks the streaming connection from the remote
 * configuration's "av" service entry and the cursor and messaging providers from the network
 * flavour. It finishes with the Session and its authorization enforcer, which are created eagerly.
 * Construct's fields must be set before InstallBindings, which Zenject handles because
 * Container.Install creates and injects this installer first.
 */
using Tangle.App.Messaging.Unity.Normcore;
using Tangle.App.OnlineUser.Normcore;
using Tangle.App.Queue;
using Tangle.App.RealtimeMovement.Unity.Normcore;
using Tangle.App.Streaming.Agora;
using Tangle.App.Streaming.Tencent;
using Tangle.App.Unity.Normcore;
using Tangle.App.UserPanelState.Normcore;
using Tangle.Avatar.Normcore;
using Tangle.PersistentData;
using Zenject;

namespace Tangle.App.Unity {
    public class UnitySessionInstaller : Installer
    {
        private TangleEnvironmentSettings _tangleEnvironmentSettings;
        private IRemoteConfiguration _remoteConfiguration;

        private ITangleLogger _logger;
        
        /// <summary>
        /// Zenject calls this while Container.Install creates the installer, before InstallBindings
        /// reads the fields.
        /// </summary>
        [Inject]
        public void Construct(TangleEnvironmentSettings tangleEnvironmentSettings, IRemoteConfiguration remoteConfiguration, ITangleLogger logger)
        {
            _tangleEnvironmentSettings = tangleEnvironmentSettings;
            _remoteConfiguration = remoteConfiguration;
            _logger = logger;
        }
        
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<RoomOperations>().AsSingle();
            Container.BindInterfacesAndSelfTo<PersistentDataStore>().AsSingle();
            Container.BindInterfacesAndSelfTo<MemberProfileDirectory>().AsSingle();
            Container.BindInterfacesTo<MessageBitAlertProvider>().AsSingle();
            // KnockServiceConfiguration is not resolved from the container. A default-constructed
            // instance is passed directly as a constructor argument.
            Container.BindInterfacesTo<MessageKnockService>().AsSingle().WithArguments(new KnockServiceConfiguration());
            Container.BindInterfacesTo<MessageMemberProfileAlertProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<HttpRequestQueue>().AsSingle();
            // This records whether a streaming connection has been bound, so the fallback below
            // binds exactly one. For example, "tencent" binds Tencent and skips the fallback,
            // while a missing entry or an unrecognised value ends up with Agora.
            bool streamingConnectionSetup = false;
            if (_remoteConfiguration.AppAttributes.ServicesConfig.TryGetValue("av", out var avService))
            {
                // C# string switches compare case-sensitively, so only the exact lowercase values
                // "agora" and "tencent" match.
                switch (avService)
                {
                    case "agora":
                        Container.BindInterfacesTo<AgoraStreamingConnection>().AsSingle();
                        streamingConnectionSetup = true;
                        break;
                    case "tencent":
                        Container.BindInterfacesTo<TencentStreamingConnection>().AsSingle();
                        streamingConnectionSetup = true;
                        break;
                    default:
                        // An unexpected value is only logged, and the fallback after the switch
                        // still binds Agora.
                        _logger.Error("Unexpected av service specified: " + avService);
                        break;
                }
            }
            if (!streamingConnectionSetup)
            {
                Container.BindInterfacesTo<AgoraStreamingConnection>().AsSingle();
            }
            Container.BindInterfacesTo<NormcoreOnlineUserProvider>().AsSingle();
            Container.BindInterfacesTo<NormcoreUserPanelStatesProvider>().AsSingle();
            Container.BindInterfacesTo<NormcoreAvatarStateProvider>().AsSingle();
            Container.BindInterfacesTo<NormcoreMessageProvider>().AsSingle();
            Container.BindInterfacesTo<NormcoreMovementProvider>().AsSingle();
            // Under DarkRift, messaging and cursor state come from DarkRift providers. Any other
            // flavour uses the Normcore cursor provider, and the Normcore message provider above
            // is bound in both cases.
            if (_tangleEnvironmentSettings.NetworkFlavour == NetworkFlavour.DarkRift)
            {
                Container.BindInterfacesAndSelfTo<DarkRiftMessagingProvider>().AsSingle();
                Container.BindInterfacesTo<DarkRiftCursorStatesProvider>().AsSingle();
            }
            else
            {
                Container.BindInterfacesTo<NormcoreCursorStatesProvider>().AsSingle();
            }
            
            Container.BindInterfacesTo<NewUserWelcomeService>().AsSingle();
            Container.BindInterfacesTo<ServerAuthorizationHeartbeatService>().AsSingle();
            
            // NonLazy constructs both of these when the container is built, instead of waiting for
            // something to request them.
            Container.BindInterfacesAndSelfTo<Session>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<SessionAuthorizationEnforcer>().AsSingle().NonLazy();
        }
    }
}
