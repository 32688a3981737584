/*
 * Builds a self-contained client with its own Zenject container and exposes its main services as
 * fields. Create loads remote configuration first, installs the normal Unity client bindings, then
 * swaps out streaming, audio effects and stored preferences before resolving. Dispose disconnects
 * asynchronously and then disposes the container's disposables.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Moq;
using Tangle.App;
using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;
using Tangle.App.Streaming.Agora;
using Tangle.Avatar;
using Tangle.Messaging;
using Tangle.PersistentData;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class Puppet : IDisposable
    {
        public bool Selected;
        public uint InitialRoomId;
        public readonly Client Client;
        public readonly Session Session;
        public readonly RoomOperations RoomOps;
        public readonly MemberProfileDirectory MemberProfiles;
        public readonly IUserPanelStateProvider UserPanels;
        public readonly ITangleBackendProvider Backend;
        public readonly IAvatarStateProvider Avatars;
        public readonly IMessageProvider Messaging;
        public readonly IKnockService Knocking;

        private readonly List<IDisposable> _disposables;

        public static async UniTask<Puppet> Create(TangleEnvironmentSettings environment, CancellationToken cancellationToken)
        {
            UnityLoggerWrapper logger = new UnityLoggerWrapper(null);
            LinkLoader linkLoader = new LinkLoader(null);
            var remoteConfiguration = new UnityRemoteConfiguration(logger, linkLoader);
            // Configuration is awaited before the container is built because it is bound as an
            // already loaded instance.
            await remoteConfiguration.Load(cancellationToken);
            var settings = new DiContainer();
            settings.BindInterfacesTo<UnityRemoteConfiguration>().FromInstance(remoteConfiguration);
            settings.BindInstance(environment);
            settings.BindInterfacesTo<UnityLoggerWrapper>().FromInstance(logger);
            settings.BindInterfacesTo<TangleBackendProvider>().AsSingle();
            settings.Install<UnityClientInstaller>();
            // Agora streaming bindings are removed and audio effects are replaced by a loose Moq
            // stub, so this client runs without that media.
            settings.UnbindInterfacesTo<AgoraStreamingConnection>();
            settings.Unbind<IAudioFXService>();
            settings.Bind<IAudioFXService>().FromInstance(Mock.Of<IAudioFXService>());
            
            // Mock to make persistent preferences ephemeral.
            var ephemeralHandler = new EphemeralPreferencesHandler(Application.version);

            // Mic, video and screen sharing start false and are backed by the ephemeral handler;
            // any other property on this loose mock returns its default.
            var preferencesProviderMock = new Mock<IPreferencesProvider>();
            var micEnabled = new Pref<bool>(nameof(IPreferencesProvider.MicEnabled), false, ephemeralHandler);
            var videoEnabled = new Pref<bool>(nameof(IPreferencesProvider.VideoEnabled), false, ephemeralHandler);
            var screenSharingEnabled = new Pref<bool>(nameof(IPreferencesProvider.ScreenSharingEnabled), false, ephemeralHandler);
            preferencesProviderMock.SetupGet(p => p.MicEnabled).Returns(micEnabled);
            preferencesProviderMock.SetupGet(p => p.VideoEnabled).Returns(videoEnabled);
            preferencesProviderMock.SetupGet(p => p.ScreenSharingEnabled).Returns(screenSharingEnabled);
            settings.Bind<IPreferencesProvider>().FromInstance(preferencesProviderMock.Object);
            // ResolveRoots creates the container's non-lazy bindings before Puppet is built from
            // the same container.
            settings.ResolveRoots();
            // Zenject fills the constructor's disposables list with every IDisposable bound in the
            // container.
            return settings.Instantiate<Puppet>();
        }

        public Puppet(Client client, Session session, RoomOperations roomOps, MemberProfileDirectory memberProfiles, IUserPanelStateProvider userPanels, ITangleBackendProvider backend, IAvatarStateProvider avatars, IMessageProvider messaging, IKnockService knocking, List<IDisposable> disposables)
        {
            Client = client;
            Session = session;
            RoomOps = roomOps;
            MemberProfiles = memberProfiles;
            UserPanels = userPanels;
            Backend = backend;
            Avatars = avatars;
            Messaging = messaging;
            Knocking = knocking;
            _disposables = disposables;
        }

        public void Dispose()
        {
            // Dispose returns before this runs, and the disposables are disposed only after the
            // disconnect finishes.
            UniTask.Void(async () =>
            {
                await Client.Disconnect(new RequestedDisconnect());
                foreach (var disposable in _disposables)
                {
                    disposable.Dispose();
                }
            });
        }
    }
}
