// Clients for the realtime jobs: a container per client filled as the app fills its own (UnityClientInstaller
// with UnitySessionInstaller, preferences), signed in against the stand-in backend, with a session connected
// to the seeded server "Commons". Two of them in one process share the stand-in rooms, matchmaker and backend.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Moq;
using Tangle;
using Tangle.App;
using Tangle.App.Streaming.Agora;
using Tangle.App.Unity;
using Tangle.Avatar.Unity;
using UnityEngine;
using Xunit;
using Zenject;

public sealed class RealtimeClient
{
    public const int MatchmakerPort = 4296;
    public readonly DiContainer Container = new DiContainer();
    public TangleEnvironmentSettings Settings;
    public User User;
    public Server Server;

    public T Get<T>() => Container.Resolve<T>();
    public Session Session => Get<Session>();

    // A fresh engine, backend and assets (with the avatar data if asked); the matchmaker for the DarkRift flavour.
    public static void Reset(NetworkFlavour flavour = NetworkFlavour.Normcore, bool avatarData = false)
    {
        EngineLoop.Reset();
        Application.version = Tangle.Player.Program.Version;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tangle-realtime-tests");
        Directory.CreateDirectory(Application.persistentDataPath);
        AbsurdServer.Store(AbsurdServerUris.Development).Reset();
        Tangle.Player.RealtimeAssets.Register();
        if (flavour == NetworkFlavour.DarkRift) DarkRift.Matchmaker.MatchmakerServer.Start(MatchmakerPort);
        if (!avatarData) return;
        Tangle.Player.Assets.Register();
        foreach (var type in new[] { typeof(AvatarData), typeof(CustomizationDataIndex), typeof(CategoryDataIndex) })
            type.GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    public static RealtimeClient Join(string name, NetworkFlavour flavour = NetworkFlavour.Normcore, string av = null) => Create(name, flavour, av).Connect();

    // Signed in, its session not yet connected; with an "av" service, with the voice and video connection the
    // app binds for it (AVInstaller's engine and devices, TrackingInstaller's error tracker), as a second app would.
    public static RealtimeClient Create(string name, NetworkFlavour flavour = NetworkFlavour.Normcore, string av = null)
    {
        var client = new RealtimeClient();
        var settings = client.Settings = new TangleEnvironmentSettings(EnvironmentType.Development, flavour, AbsurdServerUris.Development, new Uri($"tcp://127.0.0.1:{MatchmakerPort}"));
        var c = client.Container;
        var services = new System.Collections.Generic.Dictionary<string, string>();
        if (av != null) services["av"] = av;
        c.Bind<IRemoteConfiguration>().FromInstance(Mock.Of<IRemoteConfiguration>(r => r.AppAttributes == new AppAttributes { ServicesConfig = services }));
        c.BindInstance(settings);
        c.BindInterfacesTo<UnityLoggerWrapper>().FromInstance(new UnityLoggerWrapper(null));
        c.BindInterfacesTo<TangleBackendProvider>().AsSingle();
        c.BindInterfacesTo<AlwaysProFeatureSet>().AsSingle();
        c.Install<PreferencesInstaller>();
        c.Install<UnityClientInstaller>();
        // As for the app's own second client (Puppet): no voice and video connection.
        if (av == null) c.UnbindInterfacesTo<AgoraStreamingConnection>();
        else
        {
            c.Install<TrackingInstaller>();
            c.Install<AVInstaller>();
        }
        c.ResolveRoots();
        client.User = Await(AbsurdServer.Login(settings.AbsurdServerUri, $"{name}@tangle.test", name == "alice" ? "alice-pass-1" : "bob-pass-2"));
        var memberships = Await(client.Get<ITangleBackendProvider>().GetAllOwnMemberships(client.User.authToken, default));
        client.Server = memberships.Select(m => m.ExtractServerInfo()).First(s => s.name == "Commons");
        return client;
    }

    public RealtimeClient Connect()
    {
        var result = Await(Session.Connect(new SessionContext(User, Server, Settings, Guid.NewGuid()), default));
        Assert.True(result.IsT0, result.Value?.ToString());
        return this;
    }

    public void Leave() => Await(Session.Disconnect(new RequestedDisconnect()));

    public static T Await<T>(Task<T> task)
    {
        Frames.Until(() => task.IsCompleted, "the call completes");
        return task.GetAwaiter().GetResult();
    }

    public static void Await(Cysharp.Threading.Tasks.UniTask task)
    {
        var awaiter = task.GetAwaiter();
        Frames.Until(() => awaiter.IsCompleted, "the call completes");
        awaiter.GetResult();
    }

    public static void Await(Task task) => Await(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return 0; }, TaskScheduler.Default));
}

public static class Frames
{
    // Runs frames until the condition holds; fails the test if it never does.
    public static void Until(Func<bool> condition, string what) => Assert.True(EngineLoop.RunUntil(condition, 20), what);
}
