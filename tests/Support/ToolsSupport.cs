// Shared by the updates, telemetry and debug tests: the program started in a folder of its own, the App
// scene's container once the loader has opened the first view, and the objects a user would see.
using System;
using System.IO;
using System.Linq;
using TMPro;
using Tangle.App;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

public static class ToolsSupport
{
    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "tangle-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    // Launches the program (persistent data in the given folder) and runs frames until a first view is open.
    public static DiContainer Start(string persistent, params string[] args)
    {
        JalroLix.AbsurdServer.AbsurdServer.Store(Tangle.AbsurdServerUris.Development).Reset();
        Program.Launch(args.Concat(new[] { "--persistentdatapath", persistent }).ToArray());
        Assert.True(EngineLoop.RunUntil(() => View() != null, 30));
        return AppContainer();
    }

    // Signs in on the login view as a user would (email, then password), up to server select.
    public static void SignIn(string email = "alice@tangle.test", string password = "alice-pass-1")
    {
        var form = Find<LoginForm>();
        ((TMP_InputField)Wiring.Get(form, "emailInput")).text = email;
        form.loginButtonClicked.Invoke();
        Assert.True(EngineLoop.RunUntil(() => !form.OnlyEmailFieldShown));
        ((TMP_InputField)Wiring.Get(form, "passwordInput")).text = password;
        form.loginButtonClicked.Invoke();
        Assert.True(EngineLoop.RunUntil(() => View() is ServerSelectView, 30));
    }

    public static DiContainer AppContainer() =>
        Object.FindObjectsOfType<SceneContext>().FirstOrDefault(c => c.gameObject.scene.name == "App")?.Container;

    public static IView View() => AppContainer()?.TryResolve<IAppViewController>()?.CurrentView;

    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    // A copy the code spawned from its seed (the scene holds the seeds too).
    public static T Spawned<T>() where T : Component => Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name.EndsWith("(Clone)"));
}
