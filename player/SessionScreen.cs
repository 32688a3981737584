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
            Wiring.Child<AVStreamHandler>(canvas);
            Cursors(canvas);

            var installer = AppLayers.Add<SessionScreenInstaller>(canvas.gameObject, ("navigationToolbar", navigation));
            var previews = Wiring.Add<ScreenshareMenuInstaller>(((Component)Wiring.Get(installer, "screenshareMenu")).gameObject);
            AppLayers.Localize(previews.screensharePreviewPrefab.gameObject, "Session");
            foreach (var root in new[] { canvas, ((Component)Wiring.Get(installer, "sessionDirectoryUserUIPrefab")).transform,
                ((Component)Wiring.Get(installer, "sessionDirectoryRoomUIPrefab")).transform }) AppLayers.OwnTexts(root.gameObject);
            AppLayers.Localize(((Component)Wiring.Get(installer, "sessionDirectory")).gameObject, "Session Directory");
            AppLayers.Localize(canvas.gameObject, "Session");
            return new MonoInstaller[] { installer, previews };
        }

        // The control bar along the bottom: the mic, camera, screen share, status and volume toggles, each with the
        // animator it drives, then a toggle per device list that shows the list above it; the volume slider, shown by
        // its toggle, sits above the bar too.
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
            AppLayers.Add<ControlBar>(go, set.Concat(menus).Append(("environmentalVolumeSlider", slider)).ToArray());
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
        // at z 0 wherever a view puts it), pan and zoom observing the world background, which takes the pointer
        // and provides the background's context menu, and focus. Returns its installer for the scene's context.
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
            return AppLayers.Add<ViewportInstaller>(go, ("viewportSystem", system), ("pan", AppLayers.Add<Pan>(go, ("worldRoot", background), ("worldBackground", background))),
                ("zoom", AppLayers.Add<Zoom>(go, ("worldRoot", background))), ("focus", AppLayers.Add<Focus>(go)));
        }
    }
}
