// The app as the screen jobs (20-22) meet it: the program started (its App scene with the menus of
// player/AppLayers) and alice signed in, then on demand server select, or the "Commons" session opened in the
// player's Session scene as server select opens it.
// Input goes through the stand-in mouse and keys and the scene's UI input module.
using System;
using System.IO;
using System.Linq;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App;
using Tangle.App.Input;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

static class ScreenSupport
{
    public static User User;
    public static DiContainer AppScene => Context("App").Container;
    public static DiContainer SessionScene => Context("Session").Container;
    public static IAppViewController Views => AppScene.Resolve<IAppViewController>();

    public static void Launch()
    {
        AbsurdServer.Store(AbsurdServerUris.Development).Reset();
        Program.Launch(new[] { "--persistentdatapath", Path.Combine(Path.GetTempPath(), "tangle-tests", Guid.NewGuid().ToString("N")) });
        Until(() => SceneManager.GetSceneByName("App").IsValid() && Views.CurrentView is LoginView, "login opens");
        var login = AppScene.Resolve<ITangleBackendProvider>().Login("alice@tangle.test", "alice-pass-1", default);
        Until(() => login.IsCompleted, "alice signs in");
        User = login.Result;
    }

    // As TangleApp.Open goes on after a sign-in.
    public static void OpenServerSelect()
    {
        AppSupport.Wait(Views.LoadServerSelect(User, default));
        Assert.IsAssignableFrom<IServerSelectView>(Views.CurrentView);
    }

    // Opens the "Commons" session as server select does (LoadSession: the client, the session, the player's
    // Session scene), until the session view has focus.
    public static void OpenSession()
    {
        var memberships = AppScene.Resolve<ITangleBackendProvider>().GetAllOwnMemberships(User.authToken, default);
        Until(() => memberships.IsCompleted, "memberships load");
        AppSupport.Wait(Views.LoadSession(User, memberships.Result.Select(m => m.ExtractServerInfo()).First(s => s.name == "Commons"), default));
        Until(() => AppScene.Resolve<IFocusManager>().CurrentFocusable is SessionFocusable, "the session view takes focus");
    }

    static SceneContext Context(string scene) =>
        SceneManager.GetSceneByName(scene).GetRootGameObjects().Select(r => r.GetComponent<SceneContext>()).First(c => c != null);

    // Runs frames until the condition holds; fails the test if it never does.
    public static void Until(Func<bool> condition, string what) => Assert.True(EngineLoop.RunUntil(condition, 20), what);

    // The app's input actions (InputInstaller's), and a key press on one of them.
    public static TangleActions Actions => (TangleActions)Wiring.Get(AppScene.Resolve<IInputSystem>(), "_tangleInputActions");

    public static void Press(InputAction action)
    {
        action.Simulate(true);
        action.Simulate(false);
        EngineLoop.RunFrame();
    }

    // The mouse over a screen point, and over an object on a screen-space canvas or in the world.
    public static void Point(Vector2 screen)
    {
        Mouse.current.position.Simulate(screen);
        EngineLoop.RunFrame();
    }

    public static Vector2 ScreenOf(Component c) =>
        c.GetComponentInParent<Canvas>().rootCanvas.renderMode == RenderMode.WorldSpace ? (Vector2)Camera.main.WorldToScreenPoint(c.transform.position) : (Vector2)c.transform.position;

    // Runs frames until the tooltip shows this text.
    public static void ShowsTooltip(string text)
    {
        var tooltip = (Component)AppScene.Resolve<ITooltip>();
        Until(() => tooltip.gameObject.activeSelf && tooltip.GetComponentInChildren<TMPro.TMP_Text>().text == text, "the tooltip reads " + text);
    }

    // A click (press and release in place) with the left or right button.
    public static void Click(Vector2 screen, bool right = false)
    {
        var button = right ? Mouse.current.rightButton : Mouse.current.leftButton;
        Point(screen);
        button.Simulate(1);
        EngineLoop.RunFrame();
        button.Simulate(0);
        EngineLoop.RunFrames(2);
    }

    public static void Click(Component c) => Click(ScreenOf(c));

    // A drag from one screen point to another in steps, with the given button held.
    public static void Drag(Vector2 from, Vector2 to, ButtonControl button)
    {
        Point(from);
        button.Simulate(1);
        EngineLoop.RunFrame();
        for (int i = 1; i <= 4; i++) Point(from + (to - from) * (i / 4f));
        button.Simulate(0);
        EngineLoop.RunFrames(2);
    }
}
