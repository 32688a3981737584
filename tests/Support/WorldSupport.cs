// Clients for the world jobs (9, 10, 29): per client, the App scene's container as TangleInstaller fills it
// (UnityClientInstaller with the session services, input, preferences, notifications, sound, texture cache),
// signed in on the stand-in backend with its session connected to "Commons", then the Session scene's world
// (player/SessionWorld, the viewport) loaded under it as LoadSession loads its view and set up as
// SessionView.Load sets it up. Two clients share the backend (at the default address, whose uploaded files
// are served as the player serves them) and the stand-in rooms.
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Moq;
using Normal.Realtime;
using Tangle;
using Tangle.App;
using Tangle.App.Input;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Services.AudioFX;
using Tangle.App.Streaming.Agora;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Localization;
using Tangle.CommonRealtime;
using Tangle.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

public sealed class WorldClient
{
    public static readonly Uri Backend = AbsurdServerUris.Development;
    public DiContainer App, Scene;
    public User User;
    public Server Server;

    public T Get<T>() => Scene.Resolve<T>();
    public PersistentDataStore Store => Get<PersistentDataStore>();
    public EntityGroup Entities => Get<EntityGroup>();

    // A fresh engine, backend, camera and assets (with each realtime feature's load data: a Realtime root).
    public static void Reset()
    {
        AppSupport.Reset();
        AbsurdServer.Store(Backend).Reset();
        Program.ServeBackendFiles(Backend);
        Assets.Register();
        foreach (var feature in new[] { "CursorState", "Messages", "Movement", "UserPanelState", "AvatarStates", "OnlineUserCount" })
        {
            var data = ScriptableObject.CreateInstance<RealtimeLoadDataScriptableObject>();
            data.realtimeRootPrefab = new GameObject("Realtime").AddComponent<Realtime>();
            data.realtimeRootPrefab.gameObject.SetActive(false);
            data.normalAppSettings = ScriptableObject.CreateInstance<NormcoreAppSettings>();
            Resources.Register("RealtimeLoadData_" + feature, data);
        }
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 540;
        camera.nearClipPlane = -1000; // the viewport puts the camera on the world's plane (z = 0)
    }

    public static WorldClient Join(string name)
    {
        var client = new WorldClient();
        var settings = new TangleEnvironmentSettings(EnvironmentType.Development, NetworkFlavour.Normcore, Backend, null);
        var c = client.App = new DiContainer();
        c.Bind<IRemoteConfiguration>().FromInstance(Mock.Of<IRemoteConfiguration>(r => r.AppAttributes == new AppAttributes { ServicesConfig = new() }));
        c.BindInstance(settings);
        c.BindInterfacesTo<UnityLoggerWrapper>().FromInstance(new UnityLoggerWrapper(null));
        c.BindInterfacesTo<TangleBackendProvider>().AsSingle();
        c.BindInterfacesTo<UnityLocalizationProvider>().AsSingle();
        c.BindInterfacesTo<AlwaysProFeatureSet>().AsSingle();
        c.Install<PreferencesInstaller>();
        typeof(DiContainer).GetMethod(nameof(DiContainer.Install)).MakeGenericMethod(typeof(PreferencesInstaller).Assembly.GetType("Tangle.App.Unity.InputInstaller")).Invoke(c, null);
        c.Install<UnityClientInstaller>();
        c.UnbindInterfacesTo<AgoraStreamingConnection>(); // as for the app's own second client (Puppet)
        c.BindInterfacesTo<BrisafenAudioFXService>().AsSingle();
        c.BindInterfacesAndSelfTo<UnityTextureCache>().AsSingle();
        AppSupport.Notifications(c);
        c.ResolveRoots();
        client.User = Await(AbsurdServer.Login(Backend, $"{name}@tangle.test", name == "alice" ? "alice-pass-1" : "bob-pass-2"));
        client.Server = Await(c.Resolve<ITangleBackendProvider>().GetAllOwnMemberships(client.User.authToken, default))
            .Select(m => m.ExtractServerInfo()).First(s => s.name == "Commons");
        var id = Guid.NewGuid();
        var result = Await(c.Resolve<Session>().Connect(new SessionContext(client.User, client.Server, settings, id), default));
        Assert.True(result.IsT0, result.Value?.ToString());

        SceneManager.RegisterScene("Session " + name, _ =>
        {
            var root = new GameObject("Session", typeof(RectTransform)).transform;
            var viewport = Wiring.Add<ViewportInstaller>(root.gameObject);
            Wiring.Set(Wiring.Get(Wiring.Get(viewport, "viewportSystem"), "viewport"), "camera", Camera.main);
            root.gameObject.AddComponent<SceneContext>().AutoRun = false;
            root.GetComponent<SceneContext>().Installers = Tangle.Player.SessionWorld.Build(root).Append(viewport);
        });
        SceneContext.ParentContainers = new[] { c };
        SceneContext.ExtraBindingsInstallMethod = s =>
        {
            s.BindInstance(client.User);
            s.BindInstance(client.Server);
            s.Bind<Guid>().FromInstance(id);
            s.Bind<SessionContext>().AsSingle();
            s.Bind<SessionFocusable>().AsSingle(); // bound by SessionViewInstaller
        };
        SceneManager.LoadScene("Session " + name, LoadSceneMode.Additive);
        var context = SceneManager.GetSceneAt(SceneManager.sceneCount - 1).GetRootGameObjects()[0].GetComponent<SceneContext>();
        context.Run();
        client.Scene = context.Container;
        AppSupport.Wait(client.Get<EntitySystem>().Setup(default));
        return client;
    }

    // The toasts showing in this client's notification layer, newest first.
    public Toast[] Toasts => ((Transform)Wiring.Get(App.Resolve<INotificationService>(), "toastParent")).Cast<Transform>()
        .Select(t => t.GetComponent<Toast>()).Where(t => t.isActiveAndEnabled && !t.Deactivated).ToArray();

    // Runs frames until the condition holds; fails the test if it never does.
    public static void Until(Func<bool> condition, string what) => Assert.True(EngineLoop.RunUntil(condition, 20), what);

    public static T Await<T>(Task<T> task)
    {
        Await((Task)task);
        return task.Result;
    }

    public static void Await(Task task)
    {
        Until(() => task.IsCompleted, "the task completes");
        task.GetAwaiter().GetResult();
    }

    public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAAEklEQVR42mP4z8DwHxkzoAsAAA8hD/H+RRRjAAAAAElFTkSuQmCC"); // 4x2

    public static void Click(Component target) => Click(target.gameObject);
    public static void Click(GameObject target) =>
        ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    public static async Task Respond(HttpListenerContext context, (string type, byte[] body) content)
    {
        context.Response.ContentType = content.type;
        await context.Response.OutputStream.WriteAsync(content.body);
        context.Response.Close();
    }
}
