// The scenes the code loads on the start path, built by name as Unity would load them: each holds its
// SceneContext with the scene's installers and the components the installers and the view controller
// look for, with their serialized references filled (see Wiring).
using System.Linq;
using JalroLix.Core.Unity;
using Tangle.App.Streaming;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Settings;
using Tangle.App.Update;
using Tangle.Avatar.Unity;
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

        // A scene built by name as it loads; its objects then get what their prefabs lay out (Complete), and
        // their localized strings left empty are keyed in the scene's string table.
        static void Scene(string name, System.Action build, string table = null) => SceneManager.RegisterScene(name, scene =>
        {
            build();
            foreach (var root in scene.GetRootGameObjects()) Complete(root);
            if (table != null) foreach (var root in scene.GetRootGameObjects()) AppLayers.Localize(root, table);
        });

        public static void Register()
        {
            Scene(First, () =>
            {
                Context(true, new GameObject("Installers").AddComponent<TanglePreInstaller>());
                Wiring.Add<LinkLoader>(new GameObject("LinkLoader"));
                Wiring.Child<Logout>(Canvas("Call controls"));
            });
            Scene("App", () =>
            {
                var events = new GameObject("EventSystem");
                Wiring.Add<EventSystem>(events);
                var module = Wiring.Add<InputSystemUIInputModule>(events);
                var canvas = Canvas("App UI");
                var splash = Wiring.Add<Splash>(Wiring.Child<CanvasGroup>(canvas, nameof(Splash)).gameObject); // blocks only while it shows
                Wiring.Set(Wiring.Get(splash, "_statusText"), "localizedText", new UnityEngine.Localization.LocalizedString("LoginFlow", "LOADING_TEXT"));
                var installer = new GameObject("Installers").AddComponent<TangleInstaller>();
                Wiring.Set(installer, "splash", splash);
                Context(true, installer);
                Wiring.Child<TransitionUI>(canvas);
                // The screen blocker: a clear image over the screen that takes the pointer, hidden until shown, over
                // what is before it and under the pop-ups and menus after it.
                var blocker = Wiring.Child<ScreenBlockerUI>(canvas);
                var cover = (GameObject)Wiring.Get(blocker, "blockerObject");
                Wiring.Stretch(blocker);
                Wiring.Stretch(cover.transform);
                cover.AddComponent<Image>().color = Color.clear;
                cover.SetActive(false);
                NotificationLayer.Build(canvas);
                Wiring.Child<ExitFlowPopupNotifications>(canvas);
                Wiring.Child<PatcherNotifications>(canvas);
                AppLayers.Build(canvas, module);
                Wiring.Add<StartLog>(new GameObject("Start log"));
            }, "Settings Menu");
            Scene("Login", () =>
            {
                var installer = new GameObject("Installers").AddComponent<LoginInstaller>();
                AppLayers.Login(installer, Wiring.Child<LoginView>(Canvas("Login")));
                Context(false, installer);
            }, "LoginFlow");
            Scene("Server Select", () =>
            {
                var canvas = Canvas("Server Select");
                var installer = new GameObject("Installers").AddComponent<ServerSelectViewInstaller>();
                Wiring.Set(installer, "avatarCustomizationUI", Wiring.Child<AvatarCustomizationUI>(canvas));
                Context(false, installer);
                var view = Wiring.Child<ServerSelectView>(canvas);
                AppLayers.ServerSelect(view);
                // The server tiles are toggles of one group, copied from the inactive seed into its own list.
                var seed = (Component)Wiring.Get(view, "serverSelectionToggleUISeed");
                Wiring.Set(seed, "m_Group", Wiring.Get(view, "serverSelectionGroup"));
                seed.transform.SetParent(Wiring.Child<RectTransform>(view.transform, "Servers"), false);
                AppLayers.ServerTiles(seed);
                seed.gameObject.SetActive(false);
            }, "Server Select");
            // The world (SessionWorld) with the viewport over it, and on its canvas the screen (SessionScreen), the
            // session view and the user panels.
            Scene("Session", () =>
            {
                var root = new GameObject("Session", typeof(RectTransform)).transform;
                var world = SessionWorld.Build(root);
                var background = (RectTransform)((Component)Wiring.Get(world[0], "worldBackground")).transform;
                var canvas = Canvas("Session");
                Wiring.Child<SessionView>(canvas);
                Wiring.Child<KnockToastController>(canvas);
                Context(false, new MonoInstaller[] { root.gameObject.AddComponent<SessionViewInstaller>() }.Concat(world)
                    .Append(SessionScreen.Viewport(root, background)).Concat(SessionScreen.Build(canvas)).Append(UserPanels(canvas)).ToArray());
            }, "Session");
        }

        // The user panels on the session canvas; a panel, on a background that takes the pointer, holds its video target
        // and voice wave image in its middle, its status (PanelStatus) along its top, down its right side the button that
        // raises her hand under its tooltip (shown while the pointer is over her own panel; it stays put while the hand
        // slides) and the heart button (on the others' panels), the volume slider (VolumeSlider) and along its foot its name
        // (with the mute indicator) on the button that opens avatar customization, with its tooltip; its texts and hearts
        // take no clicks. Its avatar is as PanelAvatar lays it out.
        static UserPanelSystemInstaller UserPanels(Transform canvas)
        {
            var installer = canvas.gameObject.AddComponent<UserPanelSystemInstaller>();
            var panel = Wiring.Prefab<UserPanelUI>("UserPanel");
            ((Ref<IVideoRenderTarget>)Wiring.Get(panel, "renderTarget")).Value = Wiring.Child<UserPanelVideo>(panel.transform);
            var fingies = Wiring.Child<FingieUI>(panel.transform);
            UnderTooltip((Component)Wiring.Get(fingies, "fingieButton"), (Component)Wiring.Get(fingies, "fingieTooltipTarget"), panel.transform, 0.9f, 0.6f, 50);
            AppLayers.Reachable((Component)Wiring.Get(panel, "userHeartButton"), 0.9f, 0.35f, 50, 50);
            foreach (var heart in Wiring.Child<UserHeartGenerator>(panel.transform).GetComponentsInChildren<Graphic>(true)) heart.raycastTarget = false;
            PanelStatus(Wiring.Child<UserPanelStatus>(panel.transform));
            var nameButton = AppLayers.Clickable<Button>(panel.transform, nameof(UserPanelName));
            AppLayers.Place(nameButton, 0.5f, 0.1f, 240, 40); // along the panel's foot, clear of its video
            var name = nameButton.gameObject;
            AppLayers.Add<TooltipTarget>(name, ("localizedString", new UnityEngine.Localization.LocalizedString("Session", "changeAvatarTooltip")));
            Wiring.Add<UserPanelName>(name);
            ((Component)Wiring.Get(panel, "volumeWaves")).gameObject.AddComponent<Image>();
            panel.gameObject.AddComponent<Image>(); // its background, over which a remote panel shows its volume slider
            VolumeSlider((Slider)Wiring.Get(panel, "volumeSlider"), (GameObject)Wiring.Get(panel, "volumeMuteIndicator"));
            PanelAvatar((Tangle.Avatar.Unity.Avatar)Wiring.Get(panel, "avatar"));
            Wiring.Set(installer, "prefab", panel);
            AppLayers.OwnTexts(panel.gameObject);
            AppLayers.Localize(panel.gameObject, "Session");
            return installer;
        }

        // The status strip across the panel's top (a remote panel's pulls in its right edge by its label spacing): on its
        // left the button that opens the status pop-up, under its tooltip target, which holds the Session map's shortcut
        // (the table's text has no place for it, so the tooltip reads "Set your status"), beside it the status line,
        // showing the status text, that clears it.
        static void PanelStatus(UserPanelStatus status)
        {
            var strip = (RectTransform)status.transform;
            (strip.anchorMin, strip.anchorMax, strip.offsetMin, strip.offsetMax) = (new Vector2(0, 0.82f), new Vector2(1, 0.98f), Vector2.zero, Vector2.zero);
            var tooltip = (Component)Wiring.Get(status, "userStatusButtonTooltip");
            Wiring.Set(tooltip, "inputAction", UnityEngine.InputSystem.InputActionReference.Create(new TangleActions().Session.SetUserStatus));
            UnderTooltip((Component)Wiring.Get(status, "userStatusButton"), tooltip, strip, 0.08f, 0.5f, 40);
            var line = (Component)Wiring.Get(status, "userStatusContainer");
            AppLayers.Reachable(line, 0.55f, 0.5f, 280, 40);
            var text = (Component)Wiring.Get(status, "userStatusText");
            text.transform.SetParent(line.transform, false);
            Wiring.Stretch(text);
        }

        // The volume slider across the panel above its name: its background, which takes the pointer, its fill and its
        // handle, at full volume as the prefab holds it; the mute mark (shown at no volume) on its left.
        static void VolumeSlider(Slider slider, GameObject muted)
        {
            AppLayers.Reachable(slider, 0.45f, 0.25f, 200, 20);
            var (fill, handle) = (AppLayers.Clickable<RectTransform>(slider.transform, "Fill"), AppLayers.Clickable<RectTransform>(slider.transform, "Handle"));
            Wiring.Stretch(fill);
            Wiring.Stretch(handle);
            handle.sizeDelta = new Vector2(12, 0);
            (slider.fillRect, slider.handleRect) = (fill, handle);
            slider.value = 1;
            var mark = muted.AddComponent<Image>();
            mark.raycastTarget = false;
            AppLayers.Place(mark, 0.12f, 0.25f, 24, 24);
        }

        // A control under its tooltip target, which is placed on the parent where the control shows (the tooltip
        // finds its target on what the pointer is over or a parent of it).
        static void UnderTooltip(Component control, Component tooltip, Transform parent, float x, float y, float size)
        {
            tooltip.transform.SetParent(parent, false);
            AppLayers.Place(tooltip, x, y, size, size);
            control.transform.SetParent(tooltip.transform, false);
            AppLayers.Reachable(control, 0.5f, 0.5f, size, size);
        }

        // The panel's avatar: on it the motors that follow its state (talking, blinking, moving); its reactions with a
        // reset delay for each reaction (the code's default, a second) and head slots (RealtimeAssets.Slots) of their own;
        // and under its customization root the head shape binding, which puts in the look's head shape and hands over its
        // slots in their place.
        static void PanelAvatar(Tangle.Avatar.Unity.Avatar avatar)
        {
            var reactions = avatar.Reactions;
            Wiring.Add<TalkingMotor>(avatar.gameObject);
            AppLayers.Add<BlinkReactionMotor>(avatar.gameObject, ("avatarReactions", reactions));
            Wiring.Add<RootMotor>(avatar.gameObject);
            Wiring.Set(reactions, "reactionDelays", System.Enum.GetValues(typeof(Reaction)).Cast<Reaction>().Select(r => new ReactionDelay { reaction = r }).ToList());
            RealtimeAssets.Slots(reactions.HeadReactions);
            var root = ((Transform[])Wiring.Get(avatar.Customization, "customizationRoots"))[0];
            AppLayers.Add<HeadShapeBinding>(root.gameObject, ("avatarReactions", reactions));
        }

        // What the prefabs lay out beyond serialized references: a scroll view's content, the avatar customization's.
        static void Complete(GameObject root)
        {
            foreach (var scroll in root.GetComponentsInChildren<ScrollRect>(true))
                if (!scroll.content) scroll.content = Wiring.Child<RectTransform>(scroll.transform, "Content");
            foreach (var customization in root.GetComponentsInChildren<AvatarCustomizationUI>(true)) AppLayers.Customization(customization);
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
