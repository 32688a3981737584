// The app as the program starts it (player/: Program.Launch with its scenes and assets) on the stand-in
// backend, for the job tests: Boot, then SignIn as `--login` does, then OpenSession as a user on Server
// Select does; each returns the container of the scene holding what it opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.Player;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public static class AppHarness
{
    static string s_DataFolder;

    public static ServerStore Backend => AbsurdServer.Store(AbsurdServerUris.Development);
    public static DiContainer App => SceneManager.GetSceneByName("App").FindObjectOfTypeInScene<SceneContext>().Container;
    public static T Get<T>() => App.Resolve<T>();
    // The view last opened (IAppViewController.ViewOpened: loaded and set up).
    public static IView View { get; private set; }
    // The container of the scene holding the current view (Login, Server Select or Session).
    public static DiContainer ViewContainer => ((Component)View).gameObject.scene.FindObjectOfTypeInScene<SceneContext>().Container;
    // An object of the current view's scene (its prefabs' copies included).
    public static T InView<T>() => ((Component)View).gameObject.scene.FindObjectOfTypeInScene<T>(true);
    // The server tiles Server Select lists.
    public static string[] Tiles => View is ServerSelectView view ? view.GetComponentsInChildren<ServerSelectionToggleUI>().Select(t => t.Server.name).ToArray() : new string[0];
    public static IEnumerable<string> Toasts => ((Component)Get<INotificationService>()).GetComponentsInChildren<Toast>().Select(t => t.message.text);

    // Launches the program (with these arguments) on a reset backend with a new persistent data folder (or,
    // restarting, the same backend and folder), without running a frame; services are values of the remote
    // configuration changed from the shipped ones.
    public static void Launch(bool restart = false, string[] args = null, params (string key, string value)[] services)
    {
        if (!restart)
        {
            Backend.Reset();
            s_DataFolder = Path.Combine(Path.GetTempPath(), "tangle-start", Guid.NewGuid().ToString("N"));
        }
        Program.Launch((args ?? new string[0]).Concat(new[] { "--persistentdatapath", s_DataFolder }).ToArray());
        if (services.Length > 0) Serve(services);
    }

    // The shipped data with these services' values, served where the app loads its remote configuration; a
    // matchmaker it names is started as the program's --matchmakerserveruri starts one.
    static void Serve((string key, string value)[] services)
    {
        var data = Path.Combine(s_DataFolder, "data");
        foreach (var file in Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(data, Path.GetRelativePath(Application.streamingAssetsPath, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(data, "ServicesConfig.json")));
        foreach (var (key, value) in services)
        {
            config[key] = value;
            if (key == "matchmakerserveruri") DarkRift.Matchmaker.MatchmakerServer.Start(new Uri(value).Port);
        }
        File.WriteAllText(Path.Combine(data, "ServicesConfig.json"), config.ToString());
        UnityEngine.Networking.UnityWebRequest.HostOverrides["downloads.example"] = DataServer.Start(data);
    }

    // Launches and runs frames until AppLoader has opened the first view (the test host's command line has
    // no --login); returns the App scene's container.
    public static DiContainer Boot(bool restart = false, string[] args = null, params (string key, string value)[] services)
    {
        Launch(restart, args, services);
        View = null;
        Frames.Until(() => SceneManager.GetSceneByName("App").isLoaded, "the App scene loads");
        Get<IAppViewController>().ViewOpened += view => View = view;
        Frames.Until(() => View != null, "the first view opens");
        return App;
    }

    // Signs in as `--login EMAIL PASSWORD [--server NAME]` does (TangleApp.Open, run to its end); returns the
    // container of the view it leaves open.
    public static DiContainer SignIn(string email, string password, string server = null)
    {
        var app = Get<TangleApp>();
        app.Close();
        Await(app.Open(email, password, null, server));
        return ViewContainer;
    }

    // On Server Select, picks the server's tile as a user would, until its profile is loaded.
    public static void ChooseServer(string serverName)
    {
        ClickAt(((Component)View).GetComponentsInChildren<ServerSelectionToggleUI>().Single(t => t.Server.name == serverName));
        var join = (Button)Wiring.Get(View, "joinServerButton");
        var header = (Tangle.Unity.UI.Text.Text)Wiring.Get(View, "serverNameHeader");
        Frames.Until(() => header.text == serverName && join.IsInteractable(), "the tile's profile loads");
    }

    // Chooses the server and joins it; returns the Session scene's container once the session view is open.
    public static DiContainer OpenSession(string serverName)
    {
        ChooseServer(serverName);
        ClickAt((Button)Wiring.Get(View, "joinServerButton"));
        Frames.Until(() => View is SessionView, "the session opens");
        return ViewContainer;
    }

    public static void Click(Component target) =>
        ((IPointerClickHandler)target).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

    // A click with the stand-in mouse at the target, once the pointer reaches it there (see Reach).
    public static void ClickAt(Component target) => ScreenSupport.Click(Reach(target));

    // The stand-in mouse over the target, once the pointer reaches it there (see Reach).
    public static void PointAt(Component target) => ScreenSupport.Point(Reach(target));

    // Where the pointer reaches the target, once it does (on the screen, holding still as the view glides, nothing
    // over it, the splash gone).
    static Vector2 Reach(Component target)
    {
        var hits = new List<RaycastResult>();
        var at = new Vector2(-1, -1);
        Frames.Until(() =>
        {
            var was = at;
            at = ScreenSupport.ScreenOf(target);
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = at }, hits);
            return Vector2.Distance(at, was) < 0.5f && new Rect(0, 0, Screen.width, Screen.height).Contains(at) && hits.Count > 0 && hits[0].gameObject.transform.IsChildOf(target.transform);
        }, "the pointer reaches " + target.name);
        return at;
    }

    public static void Await(UniTask task)
    {
        var awaiter = task.GetAwaiter();
        Frames.Until(() => awaiter.IsCompleted, "the call completes");
        awaiter.GetResult();
    }
}
