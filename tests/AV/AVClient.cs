// One app's part in job 19 (voice and video), two of them in one process on the same stand-in backend and
// channels. The app container is filled as TangleInstaller and Puppet fill theirs (remote config, environment,
// logger, backend, UnityAppInstaller with AVInstaller, UnityClientInstaller with UnitySessionInstaller's
// streaming connection); the Session connects the services the job rests on (bits, rooms, user panels, the
// streaming connection); the session container holds what the session scene gives AVStreamHandler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Normal.Realtime;
using OneOf;
using OneOf.Types;
using Tangle;
using Tangle.App;
using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;
using Tangle.App.Streaming;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.CommonRealtime;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

sealed class AVClient
{
    static readonly Uri Backend = AbsurdServerUris.Development;

    public readonly DiContainer App = new DiContainer();
    public DiContainer View { get; private set; }
    public readonly Session Session;
    public SessionContext Context { get; private set; }
    public ControlBar Bar { get; private set; }
    public int Toasts;
    // Whether each remote user is heard, as their panel learns it.
    public readonly Dictionary<uint, bool> Talking = new Dictionary<uint, bool>();
    readonly User _user;
    readonly Server _server;
    GameObject _scene;

    public IPreferencesProvider Prefs => App.Resolve<IPreferencesProvider>();
    public IStreamingConnection Connection => App.Resolve<IStreamingConnection>();
    public uint Id => _user.userId;

    // Starts a test: a fresh engine, backend and channels, with the assets a build carries.
    public static void Reset()
    {
        EngineLoop.Reset();
        AbsurdServer.Store(Backend).Reset();
        Assets.Register();
        var prefab = new GameObject("Realtime");
        Object.DontDestroyOnLoad(prefab);
        var loadData = ScriptableObject.CreateInstance<RealtimeLoadDataScriptableObject>();
        loadData.realtimeRootPrefab = prefab.AddComponent<Realtime>();
        loadData.normalAppSettings = ScriptableObject.CreateInstance<NormcoreAppSettings>();
        Resources.Register("RealtimeLoadData_UserPanelState", loadData);
    }

    public static T Await<T>(Task<T> task)
    {
        Until(() => task.IsCompleted, "done");
        return task.Result;
    }

    // Signs in (alice or bob) with its own preferences file, sets the preferences, and joins "Commons".
    public AVClient(string name, string av = null, Action<IPreferencesProvider> prefs = null, bool join = true)
    {
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent-av", name);
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
        var config = new Config();
        if (av != null) config.AppAttributes.ServicesConfig["av"] = av;
        var environment = new TangleEnvironmentSettings(EnvironmentType.Development, NetworkFlavour.Normcore, Backend, null);
        App.BindInterfacesTo<Config>().FromInstance(config);
        App.BindInstance(environment);
        App.BindInterfacesTo<UnityLoggerWrapper>().AsSingle();
        App.BindInterfacesTo<TangleBackendProvider>().AsSingle();
        App.Install<UnityAppInstaller>();
        App.Install<UnityClientInstaller>();
        // The App scene's pieces, bound as UnityAppViewInstaller binds them.
        var canvas = Scenes.Canvas("App UI " + name);
        Load(App, canvas.gameObject, () =>
        {
            App.BindInterfacesTo<ScreenBlockerUI>().FromInstance(Wiring.Child<ScreenBlockerUI>(canvas));
            var notifications = Wiring.Child<NotificationUI>(canvas);
            notifications.QueuedToast += () => Toasts++;
            App.BindInterfacesTo<NotificationUI>().FromInstance(notifications);
            App.BindInterfacesTo<BrisafenAudioFXService>().AsSingle();
        });
        prefs?.Invoke(Prefs);

        _user = Await(AbsurdServer.Login(Backend, name + "@tangle.test", name == "alice" ? "alice-pass-1" : "bob-pass-2"));
        var commons = Await(AbsurdServer.Memberships(Backend, _user.authToken)).data.First(m => m.name == "Commons");
        _server = new Server { serverId = commons.serverId, name = commons.name, uuid = commons.uuid };
        Connection.RemoteStreamStateChanged += (uid, state) =>
        {
            if (state == StreamState.Added) Connection.AvailableIncomingAudioStreams()[uid].TransmittingStateChanged += on => Talking[uid] = on;
        };
        Session = new Session(new List<ISessionService> { App.Resolve<PersistentDataStore>(), App.Resolve<RoomOperations>(),
            App.Resolve<IUserPanelStateProvider>(), Connection }, App.Resolve<ITangleLogger>());
        if (join) Connect();
    }

    public void Connect()
    {
        Context = new SessionContext(_user, _server, App.Resolve<TangleEnvironmentSettings>(), Guid.NewGuid());
        Assert(Await(Session.Connect(Context, CancellationToken.None)).IsT0, "session connected");
    }

    public void Disconnect()
    {
        Object.Destroy(_scene);
        View?.Resolve<ISubscriptionManager>().Dispose();
        View = null;
        Await(Session.Disconnect(new RequestedDisconnect()));
    }

    // The session scene: SessionViewInstaller's bindings, the viewport over a world, the screen share menu (bound as
    // ViewportInstaller and SessionScreenInstaller bind them), AVStreamHandler and the control bar; then the view's
    // set-up.
    public void OpenSession()
    {
        View = new DiContainer(new[] { App });
        View.BindInstance(Context);
        var installers = new GameObject("Installers");
        installers.SetActive(false);
        Install(Wiring.Add<SessionViewInstaller>(installers));
        Install(Wiring.Add<ScreenshareMenuInstaller>(installers));
        _scene = Scenes.Canvas("Session " + Id).gameObject;
        Load(View, _scene, () =>
        {
            var world = Wiring.Child<WorldBackground>(_scene.transform);
            ((RectTransform)world.transform).sizeDelta = new Vector2(40000, 40000);
            View.BindInterfacesTo<WorldBackground>().FromInstance(world);
            View.BindInterfacesAndSelfTo<ViewportSystem>().FromInstance(Wiring.Child<ViewportSystem>(_scene.transform));
            View.Bind<ScreenshareMenu>().FromInstance(Wiring.Child<ScreenshareMenu>(_scene.transform));
            Wiring.Child<AVStreamHandler>(_scene.transform);
            Bar = Wiring.Child<ControlBar>(_scene.transform);
            foreach (var toggle in Bar.GetComponentsInChildren<Toggle>(true)) toggle.gameObject.AddComponent<Animator>();
            foreach (var list in Bar.GetComponentsInChildren<DeviceSelectionSubmenu>(true)) list.gameObject.SetActive(false);
            foreach (var row in Bar.GetComponentsInChildren<DeviceSelectionItem>(true)) Wiring.Set(row, "label", Wiring.Child<TextMeshProUGUI>(row.transform));
        });
        EngineLoop.RunFrame();
        View.Resolve<ISubscriptionManager>().OnConnected();
    }

    void Install(MonoInstaller installer)
    {
        View.Inject(installer);
        installer.InstallBindings();
    }

    // As a scene loads: serialized references first, then injection, then Awake and the rest.
    static void Load(DiContainer container, GameObject root, Action build)
    {
        root.SetActive(false);
        build();
        foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            container.Inject(behaviour);
        root.SetActive(true);
    }

    // The settings menu's audio and video page (App scene), its preview showing on a panel video, loaded as the
    // menu loads it.
    public AudioVideoSettings Settings()
    {
        var root = Scenes.Canvas("Settings " + Id).gameObject;
        AudioVideoSettings page = null;
        Load(App, root, () =>
        {
            page = Wiring.Child<AudioVideoSettings>(root.transform);
            var preview = (JalroLix.Core.Unity.Ref<IVideoRenderTarget>)Wiring.Get(Wiring.Get(page, "avPreviewHandler"), "previewVideo");
            preview.Value = Wiring.Child<UserPanelVideo>(root.transform);
        });
        page.Load();
        return page;
    }

    // What a user panel of the other user does with their stream when it shows: bind its video and let the
    // subscription manager pick it up.
    public UserPanelVideo Panel(AVClient other)
    {
        var video = Connection.AvailableIncomingVideoStreams()[other.Id];
        var root = new GameObject("Panel of " + other.Id);
        UserPanelVideo panel = null;
        Load(View, root, () => panel = Wiring.Child<UserPanelVideo>(root.transform));
        panel.Initialize(video);
        video.IsVisible = true;
        View.Resolve<ISubscriptionManager>().RecalculateSubscription(other.Id);
        return panel;
    }

    // Clicks a toggle (a control bar button, a menu row), then lets a frame pass as between two clicks.
    public static void Click(object owner, string field = null)
    {
        var toggle = field == null ? ((Component)owner).GetComponentInChildren<Toggle>(true) : (Toggle)Wiring.Get(owner, field);
        toggle.isOn = !toggle.isOn;
        EngineLoop.RunFrame();
    }

    // The picture a panel shows, once it shows one, and its colour.
    public static Texture2D Picture(UserPanelVideo panel) => ((RawImage)Wiring.Get(panel, "streamGraphic")).texture as Texture2D;

    public static Color32 Shows(UserPanelVideo panel, Func<Color32, bool> until = null)
    {
        Color32 Seen() => Picture(panel).GetPixels(0, 0, 1, 1)[0];
        Until(() => Picture(panel) != null && (until == null || until(Seen())), "shown");
        return Seen();
    }

    public static void Until(Func<bool> condition, string what) => Assert(EngineLoop.RunUntil(condition, 20), what);

    static void Assert(bool condition, string what)
    {
        if (!condition) throw new Xunit.Sdk.XunitException("not " + what);
    }

    class Config : IRemoteConfiguration
    {
        public AppAttributes AppAttributes { get; } = new AppAttributes
            { ServicesConfig = new Dictionary<string, string>(), VersionNumber = new Dictionary<string, string>() };

        public Task<OneOf<Success, InternetUnreachable, ConnectionFailed, UnexpectedError>> Load(CancellationToken cancellationToken) =>
            Task.FromResult<OneOf<Success, InternetUnreachable, ConnectionFailed, UnexpectedError>>(new Success());
    }
}
