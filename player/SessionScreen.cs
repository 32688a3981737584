// The Session scene's screen as its objects and prefabs hold them: the navigation toolbar (a cursor and a move
// mode toggle, each with its animator, and the fit, home and zoom buttons), the tool bar with a tool per entity
// type, the session directory, avatar customization and screen share parts SessionScreenInstaller binds, and the
// viewport over the world that ViewportInstaller binds. Wiring fills the references; on top of that what is
// clicked has an image for the pointer to hit and a place of its own, texts the code writes (the directory rows'
// too) show their own text, and localized strings are keyed by name.
using System.Linq;
using Tangle.App.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.Player
{
    public static class SessionScreen
    {
        // Builds the screen UI on the session canvas; returns its installers (the screen's, the screen share
        // menu's previews') for the scene's context.
        public static MonoInstaller[] Build(Transform canvas)
        {
            var bar = Wiring.Child<HorizontalLayoutGroup>(canvas, nameof(NavigationToolbar));
            AppLayers.Place(bar, 0.85f, 0.05f, 480, 60);
            var toggles = new[] { AppLayers.Clickable<Toggle>(bar.transform, "Cursors"), AppLayers.Clickable<Toggle>(bar.transform, "Move mode") };
            foreach (var toggle in toggles) toggle.gameObject.AddComponent<Animator>();
            var buttons = new[] { "Fit", "Home", "Zoom in", "Zoom out" }.Select(name => AppLayers.Clickable<Button>(bar.transform, name)).ToArray();
            var navigation = AppLayers.Add<NavigationToolbar>(bar.gameObject, ("cursorToggle", toggles[0]), ("moveModeToggle", toggles[1]),
                ("fitToViewButton", buttons[0]), ("returnHomeButton", buttons[1]), ("zoomInButton", buttons[2]), ("zoomOutButton", buttons[3]));

            var tools = Wiring.Child<VerticalLayoutGroup>(canvas, nameof(ToolBar));
            AppLayers.Place(tools, 0.03f, 0.5f, 60, 300);
            tools.gameObject.AddComponent<ToolBar>();
            Tool<StickyToolItem>(tools.transform, canvas);
            Tool<ImageToolItem>(tools.transform, canvas);
            Tool<RoomToolItem>(tools.transform, canvas);
            Tool<SmartUrlToolItem>(tools.transform, canvas);

            ControlBar(canvas);
            FullScreenView(Wiring.Child<AVStreamHandler>(canvas).fsdt);
            Cursors(canvas);

            var installer = AppLayers.Add<SessionScreenInstaller>(canvas.gameObject, ("navigationToolbar", navigation));
            var previews = Wiring.Add<ScreenshareMenuInstaller>(((Component)Wiring.Get(installer, "screenshareMenu")).gameObject);
            ScreenshareMenu((ScreenshareMenu)Wiring.Get(installer, "screenshareMenu"), previews.screensharePreviewPrefab);
            AppLayers.Localize(previews.screensharePreviewPrefab.gameObject, "Session");
            foreach (var root in new[] { canvas, ((Component)Wiring.Get(installer, "sessionDirectoryUserUIPrefab")).transform,
                ((Component)Wiring.Get(installer, "sessionDirectoryRoomUIPrefab")).transform }) AppLayers.OwnTexts(root.gameObject);
            AppLayers.Localize(((Component)Wiring.Get(installer, "sessionDirectory")).gameObject, "Session Directory");
            AppLayers.Localize(canvas.gameObject, "Session");
            return new MonoInstaller[] { installer, previews };
        }

        // The control bar along the bottom: the mic, camera, screen share, status and volume toggles, each with the
        // animator it drives (the status toggle with the dot that shows while the user has a status), then a toggle
        // per device list that shows the list above it; the volume slider, shown by its toggle, sits above the bar too
        // (its volume icons take no clicks).
        static void ControlBar(Transform canvas)
        {
            var go = Wiring.Child<RectTransform>(canvas, nameof(Tangle.App.Unity.ControlBar)).gameObject;
            AppLayers.Place(go.transform, 0.5f, 0.05f, 640, 60);
            var buttons = Wiring.Child<HorizontalLayoutGroup>(go.transform, "Buttons");
            ((RectTransform)buttons.transform).sizeDelta = new Vector2(640, 60);
            Toggle Toggle(string name)
            {
                var toggle = AppLayers.Clickable<Toggle>(buttons.transform, name);
                toggle.gameObject.AddComponent<Animator>();
                return toggle;
            }
            var set = new (string, object)[] { ("audioMuteToggle", Toggle("Mic")), ("videoMuteToggle", Toggle("Camera")), ("screenShareToggle", Toggle("Screen share")),
                ("userStatusToggle", Toggle("Status")), ("environmentalVolumeToggle", Toggle("Volume")) };
            var menus = new[] { "videoOutput", "audioInput", "audioOutput" }.Select((name, i) => (name, (object)DeviceMenu(go.transform, Toggle(name + " devices"), i))).ToArray();
            var slider = AppLayers.Add<EnvironmentalVolumeSlider>(Wiring.Child<RectTransform>(go.transform, "Volume slider").gameObject,
                ("volumeSlider", AppLayers.Clickable<Slider>(go.transform, "Slider")));
            AppLayers.Place(slider.VolumeSlider, 0.6f, 3f, 200, 30);
            slider.VolumeSlider.gameObject.SetActive(false);
            foreach (var icon in (Image[])Wiring.Get(slider, "environmentalVolumeIndicator")) icon.raycastTarget = false;
            var indicator = Wiring.Child<Image>(((Component)set.First(s => s.Item1 == "userStatusToggle").Item2).transform, "Status indicator");
            indicator.raycastTarget = false;
            AppLayers.Place(indicator, 0.85f, 0.85f, 12, 12);
            indicator.gameObject.SetActive(false);
            AppLayers.Add<ControlBar>(go, set.Concat(menus).Append(("environmentalVolumeSlider", slider)).Append(("userStatusIndicator", indicator.gameObject)).ToArray());
        }

        // The full screen view of a stream shows only once a stream is chosen for it.
        static void FullScreenView(FullScreenToggleDebug view)
        {
            var container = (GameObject)Wiring.Get(view, "parentContainer");
            ((Component)Wiring.Get(view, "rawImage")).transform.SetParent(container.transform, false);
            container.SetActive(false);
        }

        // The screen share menu: a full screen overlay that cancels when clicked, and over it the panel in the middle
        // with the screen and window tabs at its top, the previews in a grid below them (each clicked through its toggle,
        // its picture and label taking no clicks), and the cancel and confirm buttons at its bottom, the close button in
        // its corner.
        static void ScreenshareMenu(ScreenshareMenu menu, ScreensharePreviewButton preview)
        {
            Wiring.Stretch(menu);
            var panel = (GameObject)Wiring.Get(menu, "panel");
            AppLayers.Reachable(panel.transform, 0.5f, 0.5f, 1000, 640);
            void Cover(Component c)
            {
                AppLayers.Reachable(c, 0, 0, 0, 0);
                Wiring.Stretch(c);
            }
            var overlay = (Component)Wiring.Get(menu, "overlayButton");
            Cover(overlay);
            overlay.transform.SetAsFirstSibling();
            foreach (var (field, x, y, width, height) in new[] { ("categoryUI", 0.5f, 0.9f, 400f, 60f), ("spawnContainer", 0.5f, 0.5f, 900f, 360f),
                ("cancelButton", 0.3f, 0.08f, 200f, 50f), ("confirmButton", 0.7f, 0.08f, 200f, 50f), ("closeButton", 0.96f, 0.93f, 40f, 40f) })
            {
                var part = (Component)Wiring.Get(menu, field);
                part.transform.SetParent(panel.transform, false);
                if (part is Button) AppLayers.Reachable(part, x, y, width, height);
                else AppLayers.Place(part, x, y, width, height);
            }
            var tabs = (Component)Wiring.Get(menu, "categoryUI");
            AppLayers.Reachable((Component)Wiring.Get(tabs, "screenToggle"), 0.25f, 0.5f, 180, 50);
            AppLayers.Reachable((Component)Wiring.Get(tabs, "windowToggle"), 0.75f, 0.5f, 180, 50);
            ((RectTransform)Wiring.Get(menu, "spawnContainer")).gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(280, 170);
            foreach (var graphic in preview.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
            Cover((Component)Wiring.Get(preview, "toggle"));
        }

        // A device list: its rows (copies of an inactive seed toggle, the group's first active toggle the choice)
        // stack in its container; the toggle in the bar shows and hides it.
        static DeviceSelectionSubmenu DeviceMenu(Transform bar, Toggle opener, int index)
        {
            var menu = Wiring.Child<ToggleGroup>(bar, opener.name);
            AppLayers.Place(menu, 0.6f + index * 0.15f, 3f, 240, 120);
            var rows = Wiring.Child<VerticalLayoutGroup>(menu.transform, "Devices");
            ((RectTransform)rows.transform).sizeDelta = new Vector2(240, 120);
            var seed = AppLayers.Clickable<Toggle>(menu.transform, "Device");
            Wiring.Add<DeviceSelectionItem>(seed.gameObject);
            seed.gameObject.SetActive(false);
            var submenu = AppLayers.Add<DeviceSelectionSubmenu>(menu.gameObject, ("deviceSelectionSeed", seed.GetComponent<DeviceSelectionItem>()), ("deviceContainer", rows.transform));
            opener.onValueChanged.AddPersistentListener((UnityAction<bool>)menu.gameObject.SetActive);
            menu.gameObject.SetActive(false);
            return submenu;
        }

        // The shared cursors over the screen: a cursor copied from the prefab per user shows their name on a
        // background and the pointer's fill and outline, in the colour of their room.
        static void Cursors(Transform canvas)
        {
            var cursor = Wiring.Prefab<SharedCursor>(nameof(SharedCursor));
            var ui = Wiring.Child<RectTransform>(cursor.transform, "UI");
            AppLayers.Add<CursorUI>(cursor.gameObject, ("uiContainer", ui.gameObject), ("cursorFillGraphic", Wiring.Child<Image>(ui, "Fill")),
                ("cursorOutlineGraphic", Wiring.Child<Image>(ui, "Outline")), ("usernameBackground", Wiring.Child<Image>(ui, "Name")), ("username", Wiring.Child<TMPro.TextMeshProUGUI>(ui, "Username")));
            foreach (var graphic in cursor.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
            AppLayers.Add<SharedCursorSystem>(Wiring.Child<RectTransform>(canvas, nameof(SharedCursorSystem)).gameObject, ("sharedCursorPrefab", cursor));
        }

        // A palette tool: its toggle and animator on it, its icon dragged across the whole canvas, its tooltip
        // keyed by its type.
        static void Tool<T>(Transform bar, Transform canvas) where T : ToolItem
        {
            var tool = AppLayers.Clickable<Toggle>(bar, typeof(T).Name);
            tool.gameObject.AddComponent<Animator>();
            AppLayers.Add<T>(tool.gameObject, ("dragParent", canvas), ("tooltip", new LocalizedString("Session", typeof(T).Name)));
        }

        // The viewport over the world: its camera (the main camera, whose near plane lies behind the world plane
        // at z 0 wherever a view puts it), pan and zoom observing the world (the background's parent, which holds
        // the entities too), the background, which takes the pointer and provides the background's context menu,
        // and focus. Returns its installer for the scene's context.
        public static ViewportInstaller Viewport(Transform sessionRoot, RectTransform background)
        {
            var go = new GameObject(nameof(Viewport)) { tag = "MainCamera" };
            go.transform.SetParent(sessionRoot, false);
            var camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 540;
            camera.nearClipPlane = -1000;
            if (!background.GetComponent<Graphic>()) background.gameObject.AddComponent<Image>();
            AppLayers.Add<BackgroundContextMenuItems>(background.gameObject);
            AppLayers.Localize(background.gameObject, "Session");
            AppLayers.Add<FocusOnRoomChange>(go);
            var system = AppLayers.Add<ViewportSystem>(go, ("viewport", AppLayers.Add<Viewport>(go)));
            var world = (RectTransform)background.parent;
            return AppLayers.Add<ViewportInstaller>(go, ("viewportSystem", system), ("pan", AppLayers.Add<Pan>(go, ("worldRoot", world), ("worldBackground", background))),
                ("zoom", AppLayers.Add<Zoom>(go, ("worldRoot", world))), ("focus", AppLayers.Add<Focus>(go)));
        }
    }
}
