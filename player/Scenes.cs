// The scenes the code loads on the start path, built by name as Unity would load them: each holds its
// SceneContext with the scene's installers and the components the installers and the view controller
// look for, with their serialized references filled (see Wiring).
using System.Linq;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Settings;
using Tangle.App.Update;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace Tangle.Player
{
    public static class Scenes
    {
        public const string First = "Preloader";

        public static void Register()
        {
            SceneManager.RegisterScene(First, _ =>
            {
                Context(true, new GameObject("Installers").AddComponent<TanglePreInstaller>());
                Wiring.Add<LinkLoader>(new GameObject("LinkLoader"));
                Wiring.Child<Logout>(Canvas("Call controls"));
            });
            SceneManager.RegisterScene("App", _ =>
            {
                var camera = Wiring.Add<Camera>(new GameObject("Main Camera") { tag = "MainCamera" });
                camera.orthographic = true;
                var events = new GameObject("EventSystem");
                Wiring.Add<EventSystem>(events);
                Wiring.Add<InputSystemUIInputModule>(events);
                var canvas = Canvas("App UI");
                var splash = Wiring.Child<Splash>(canvas);
                var installer = new GameObject("Installers").AddComponent<TangleInstaller>();
                Wiring.Set(installer, "splash", splash);
                Context(true, installer);
                Wiring.Child<TransitionUI>(canvas);
                Wiring.Child<NotificationUI>(canvas);
                Wiring.Child<ExitFlowPopupNotifications>(canvas);
                Wiring.Child<ContextMenuUI>(canvas);
                Wiring.Child<ScreenBlockerUI>(canvas);
                Wiring.Child<TooltipUI>(canvas);
                Wiring.Child<SettingsMenuToggle>(canvas);
                Wiring.Child<SettingsContextMenu>(canvas).gameObject.SetActive(false);
                Wiring.Child<SettingsMenu>(canvas).gameObject.SetActive(false);
                Wiring.Child<PatcherNotifications>(canvas);
            });
            SceneManager.RegisterScene("Login", _ =>
            {
                Context(false, new GameObject("Installers").AddComponent<LoginInstaller>());
                Wiring.Child<LoginView>(Canvas("Login"));
            });
            SceneManager.RegisterScene("Server Select", _ =>
            {
                Context(false, new GameObject("Installers").AddComponent<ServerSelectViewInstaller>());
                Wiring.Child<ServerSelectView>(Canvas("Server Select"));
            });
            SceneManager.RegisterScene("Session", _ =>
            {
                var installers = new GameObject("Installers");
                Context(false, installers.AddComponent<SessionViewInstaller>(), installers.AddComponent<SessionScreenInstaller>(),
                    installers.AddComponent<WorldInstaller>(), installers.AddComponent<ViewportInstaller>(), installers.AddComponent<UserPanelSystemInstaller>());
                Wiring.Child<SessionView>(Canvas("Session"));
            });
        }

        // A screen-space canvas that receives pointer events.
        public static Transform Canvas(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            go.AddComponent<CanvasScaler>();
            go.AddComponent<GraphicRaycaster>();
            return go.transform;
        }

        static void Context(bool autoRun, params MonoInstaller[] installers)
        {
            foreach (var installer in installers) Wiring.Add(installer.gameObject, installer.GetType());
            var context = installers[0].gameObject.AddComponent<SceneContext>();
            context.AutoRun = autoRun;
            context.Installers = installers;
        }
    }
}
