// The App scene's menus as their prefabs hold them: the context menu and the tooltip, each with the input
// component that drives it from the scene's UI input module, the settings toggle with its menu of entries and
// the settings menu with its pages, and the canvas's UI scaling. Wiring fills the references; on top of that
// what is clicked has an image for the pointer to hit and a place of its own, the menu of entries starts hidden
// (the settings menu hides itself in Awake, the context menu its seed), each entry runs what its inspector
// event names, texts the code writes show their own text, and localized strings are keyed by name.
using System;
using System.Linq;
using System.Reflection;
using JalroLix.Core.Unity;
using Tangle.App.Streaming;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Settings;
using Tangle.Unity.UI.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Localization;
using UnityEngine.UI;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.Player
{
    public static class AppLayers
    {
        // Builds the layers on the App UI canvas, after the notification layer and screen blocker so that they
        // sit above them; the input module is the scene's event system's.
        public static void Build(Transform canvas, InputSystemUIInputModule module)
        {
            Wiring.Add<UIScaling>(canvas.gameObject);

            var menu = Wiring.Child<RectTransform>(canvas, nameof(ContextMenuUI));
            var list = Wiring.Child<VerticalLayoutGroup>(menu, "Menu");
            var item = Clickable<Button>(list.transform, "Item");
            Size(item, 200, 30);
            var seed = Add<ContextMenuItemUI>(item.gameObject, ("label", Wiring.Child<TextMeshProUGUI>(item.transform)));
            var ui = Add<ContextMenuUI>(menu.gameObject, ("menuContainer", list.transform), ("menuCanvasGroup", list.gameObject.AddComponent<CanvasGroup>()), ("menuItemUISeed", seed));
            Add<ContextMenuInput>(menu.gameObject, ("contextMenuUI", ui), ("inputModule", module));

            var tooltip = Wiring.Child<RectTransform>(canvas, nameof(TooltipUI)).gameObject;
            tooltip.AddComponent<CanvasGroup>();
            tooltip.AddComponent<VerticalLayoutGroup>();
            var tooltipUI = Add<TooltipUI>(tooltip, ("label", Wiring.Child<TextMeshProUGUI>(tooltip.transform)));
            Add<TooltipInput>(Wiring.Child<RectTransform>(canvas, nameof(TooltipInput)).gameObject, ("tooltipUI", tooltipUI), ("inputModule", module));

            Settings(canvas);
            OwnTexts(canvas.gameObject);
        }

        // Texts without a localized string of their own show what the code writes; none takes the pointer.
        internal static void OwnTexts(GameObject root)
        {
            foreach (var text in root.GetComponentsInChildren<TMP_Text>(true))
            {
                text.raycastTarget = false;
                if (text is Text own && own.LocalizedString.IsEmpty) own.TextSource = TextSource.Self;
            }
        }

        // The toggle in the top right corner, its menu of entries below it, and the settings menu in the middle
        // with its category list on the left and its pages on the right.
        static void Settings(Transform canvas)
        {
            Place(Clickable<SettingsMenuToggle>(canvas, nameof(SettingsMenuToggle)), 0.97f, 0.95f, 60, 60);
            var entries = Wiring.Child<SettingsContextMenu>(canvas);
            Place(entries, 0.9f, 0.6f, 240, 400);
            entries.gameObject.AddComponent<VerticalLayoutGroup>();
            var settings = Wiring.Child<SettingsMenu>(canvas);
            Place(settings, 0.5f, 0.5f, 1000, 600);
            var categories = (Transform)Wiring.Get(settings, "categoryContainer");
            Place(categories, 0.12f, 0.5f, 200, 500);
            categories.gameObject.AddComponent<VerticalLayoutGroup>();
            var category = (SettingsMenuCategory)Wiring.Get(settings, "categoryPrefab");
            Clickable<LayoutElement>(category.transform, "Background").preferredHeight = 50;
            Wiring.Child<Text>(category.transform);
            OwnTexts(category.gameObject);
            var pages = new SettingsPageUI[] { Page<GeneralSettings>(settings), Page<AudioVideoSettings>(settings, Preview), Page<ShortcutsSettings>(settings),
                Page<HelpAccountSettings>(settings), Page<TangleProSettings>(settings) };
            Wiring.Set(settings, "settingsPageUis", pages);
            Shortcuts((ShortcutsSettings)pages[2]);
            Localize(settings.gameObject, "Settings");

            Entry(entries, "General", settings.ShowGeneralPage);
            Entry(entries, "AudioVideo", settings.ShowAudioVideoPage);
            Entry(entries, "Shortcuts", settings.ShowShortcutsPage);
            Entry(entries, "HelpAccount", settings.ShowHelpAndAccountPage);
            Entry(entries, "PatchNotes", entries.ShowPatchNotesPopup);
            Wiring.Set(entries, "leaveText", Entry(entries, null, entries.LogOutOrLeaveServer)); // labelled by the menu per view
            Entry(entries, "Exit", entries.ExitApp);
            Localize(entries.gameObject, "Settings");
            entries.gameObject.SetActive(false);
        }

        // A page whose controls stack down its area, each with an image to click (and nothing else to hit).
        static T Page<T>(SettingsMenu settings, Action<T> fill = null) where T : SettingsPageUI
        {
            var page = Wiring.Child<T>(settings.transform);
            fill?.Invoke(page);
            Place(page, 0.6f, 0.5f, 700, 550);
            Wiring.Set(page, "pageTitleLocalizedString", new LocalizedString("Settings", typeof(T).Name));
            foreach (var graphic in page.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
            foreach (var control in page.GetComponentsInChildren<Selectable>(true)) control.gameObject.AddComponent<Image>();
            page.gameObject.AddComponent<VerticalLayoutGroup>();
            return page;
        }

        // The camera preview shows on a panel video.
        static void Preview(AudioVideoSettings page)
        {
            var handler = (Component)Wiring.Get(page, "avPreviewHandler");
            ((Ref<IVideoRenderTarget>)Wiring.Get(handler, "previewVideo")).Value = Wiring.Child<UserPanelVideo>(handler.transform);
        }

        // The page lists the session's navigation shortcuts as the app's action asset binds them.
        static void Shortcuts(ShortcutsSettings page)
        {
            var session = new TangleActions().Session;
            var actions = new[] { session.ToggleCursors, session.ToggleMoveMode, session.CameraFit, session.ZoomIn, session.ZoomOut, session.Home };
            Wiring.Set(page, "shortcutSections", new[]
            {
                new ShortcutSection
                {
                    categoryLocalizedString = new LocalizedString("Settings", "Navigation"),
                    sectionContent = actions.Select(a => new ShortcutSectionContent { contentLocalizedString = new LocalizedString("Settings", a.name), inputAction = InputActionReference.Create(a) }).ToArray()
                }
            });
            var item = (ShortcutsSettingsLineItem)Wiring.Get(page, "shortcutSettingsLineItem");
            ((Transform)Wiring.Get(item, "keyContainer")).gameObject.AddComponent<HorizontalLayoutGroup>();
            OwnTexts(((Component)Wiring.Get(item, "shortcutKeyPrefab")).gameObject);
            OwnTexts(((Component)Wiring.Get(item, "separatorPrefab")).gameObject);
            Localize(((Component)Wiring.Get(item, "separatorPrefab")).gameObject, "Settings");
        }

        // An entry whose button runs the action, as its inspector event names it, with its label localized by
        // its name (when it has one); returns the label.
        static Text Entry(SettingsContextMenu menu, string name, UnityAction action)
        {
            var entry = Clickable<SettingsContextMenuUI>(menu.transform, name ?? "Leave", true);
            Size(entry, 240, 40);
            ((UnityEvent)Wiring.Get(entry, "onClickAction")).AddPersistentListener(action);
            var label = Wiring.Child<Text>(entry.transform);
            if (name != null) Wiring.Set(label, "localizedText", new LocalizedString("Settings", name));
            return label;
        }

        // A new child with an image for the pointer to hit, which a button or toggle there is clicked through.
        internal static T Clickable<T>(Transform parent, string name, bool button = false) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            if (button) go.AddComponent<Button>();
            return Wiring.Add<T>(go);
        }

        // Centred at a point given as a fraction of the parent's rect, of the given size.
        internal static void Place(Component c, float x, float y, float width, float height)
        {
            var rt = (RectTransform)c.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(x, y);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(width, height);
        }

        static void Size(Component c, float width, float height)
        {
            var layout = c.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = width;
            layout.preferredHeight = height;
        }

        // Localized strings left empty (texts' aside) are keyed by their field's name in the table.
        internal static void Localize(GameObject root, string table)
        {
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                for (var t = component.GetType(); t != typeof(MonoBehaviour) && !(component is Text); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.FieldType == typeof(LocalizedString) && !(f.GetValue(component) is LocalizedString { IsEmpty: false })) f.SetValue(component, new LocalizedString(table, f.Name));
        }

        // A component with the given references set, its others filled by Wiring.
        internal static T Add<T>(GameObject go, params (string field, object value)[] set) where T : Component
        {
            var component = go.GetComponent<T>() ?? go.AddComponent<T>();
            foreach (var (field, value) in set) Wiring.Set(component, field, value);
            return Wiring.Add<T>(go);
        }
    }
}
