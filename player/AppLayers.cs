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
        // with its category list on the left and its pages on the right; each menu's face takes the pointer, so a click
        // on it off its controls does not reach the screen blocker behind it.
        static void Settings(Transform canvas)
        {
            Place(Clickable<SettingsMenuToggle>(canvas, nameof(SettingsMenuToggle)), 0.97f, 0.95f, 60, 60);
            var entries = Wiring.Child<SettingsContextMenu>(canvas);
            Reachable(entries, 0.9f, 0.6f, 240, 400);
            entries.gameObject.AddComponent<VerticalLayoutGroup>();
            var settings = Wiring.Child<SettingsMenu>(canvas);
            Reachable(settings, 0.5f, 0.5f, 1000, 600);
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
            Localize(settings.gameObject, "Settings Menu");
            Reachable((Component)Wiring.Get(settings, "closeButton"), 0.97f, 0.95f, 50, 50);

            Entry(entries, "General", settings.ShowGeneralPage);
            Entry(entries, "AudioVideo", settings.ShowAudioVideoPage);
            Entry(entries, "Shortcuts", settings.ShowShortcutsPage);
            Entry(entries, "HelpAccount", settings.ShowHelpAndAccountPage);
            Entry(entries, "PatchNotes", entries.ShowPatchNotesPopup);
            Wiring.Set(entries, "leaveText", Entry(entries, null, entries.LogOutOrLeaveServer)); // labelled by the menu per view
            Entry(entries, "Exit", entries.ExitApp);
            Localize(entries.gameObject, "Settings Menu");
            entries.gameObject.SetActive(false);
        }

        // A page whose controls stack down its area, each with an image to click (and nothing else to hit).
        static T Page<T>(SettingsMenu settings, Action<T> fill = null) where T : SettingsPageUI
        {
            var page = Wiring.Child<T>(settings.transform);
            fill?.Invoke(page);
            Place(page, 0.6f, 0.5f, 700, 550);
            Wiring.Set(page, "pageTitleLocalizedString", new LocalizedString("Settings Menu", typeof(T).Name));
            foreach (var graphic in page.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
            foreach (var control in page.GetComponentsInChildren<Selectable>(true)) control.gameObject.AddComponent<Image>();
            page.gameObject.AddComponent<VerticalLayoutGroup>();
            return page;
        }

        // The camera preview shows on a panel video; the device dropdowns' lists (and their rows' seed) start hidden.
        static void Preview(AudioVideoSettings page)
        {
            var handler = (Component)Wiring.Get(page, "avPreviewHandler");
            ((Ref<IVideoRenderTarget>)Wiring.Get(handler, "previewVideo")).Value = Wiring.Child<UserPanelVideo>(handler.transform);
            foreach (var list in page.GetComponentsInChildren<DeviceSelectionSubmenu>(true))
            {
                ((Component)Wiring.Get(list, "deviceSelectionSeed")).gameObject.SetActive(false);
                list.gameObject.SetActive(false);
            }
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
                    categoryLocalizedString = new LocalizedString("Settings Menu", "Navigation"),
                    sectionContent = actions.Select(a => new ShortcutSectionContent { contentLocalizedString = new LocalizedString("Settings Menu", a.name), inputAction = InputActionReference.Create(a) }).ToArray()
                }
            });
            var item = (ShortcutsSettingsLineItem)Wiring.Get(page, "shortcutSettingsLineItem");
            ((Transform)Wiring.Get(item, "keyContainer")).gameObject.AddComponent<HorizontalLayoutGroup>();
            OwnTexts(((Component)Wiring.Get(item, "shortcutKeyPrefab")).gameObject);
            OwnTexts(((Component)Wiring.Get(item, "separatorPrefab")).gameObject);
            Localize(((Component)Wiring.Get(item, "separatorPrefab")).gameObject, "Settings Menu");
        }

        // An entry whose button runs the action, as its inspector event names it, with its label localized by
        // its name (when it has one); returns the label.
        static Text Entry(SettingsContextMenu menu, string name, UnityAction action)
        {
            var entry = Clickable<SettingsContextMenuUI>(menu.transform, name ?? "Leave", true);
            Size(entry, 240, 40);
            ((UnityEvent)Wiring.Get(entry, "onClickAction")).AddPersistentListener(action);
            var label = Wiring.Child<Text>(entry.transform);
            if (name != null) Wiring.Set(label, "localizedText", new LocalizedString("Settings Menu", name));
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

        // Placed as Place does, with an image of its own for the pointer to hit.
        internal static void Reachable(Component c, float x, float y, float width, float height)
        {
            Place(c, x, y, width, height);
            var graphic = c.GetComponent<Graphic>();
            if (!graphic) graphic = c.gameObject.AddComponent<Image>();
            graphic.raycastTarget = true;
        }

        // The login view on its canvas with the form the installer binds, whose fields, toggle and button sit where a
        // click reaches them.
        internal static void Login(LoginInstaller installer, LoginView view)
        {
            var form = Wiring.Child<LoginForm>(view.transform);
            Wiring.Set(installer, "loginView", view);
            Wiring.Set(installer, "form", form);
            Wiring.Stretch(view);
            Wiring.Stretch(form);
            float y = 0.65f;
            foreach (var control in new[] { "emailInput", "passwordInput", "rememberMeToggle", "loginButton" })
                Reachable((Component)Wiring.Get(form, control), 0.5f, y -= 0.1f, 400, 60);
            Reachable((Component)Wiring.Get(form, "clearUsernameButton"), 0.63f, 0.55f, 60, 60); // beside the email field
            Reachable((Component)Wiring.Get(form, "forgotPasswordButton"), 0.5f, 0.15f, 400, 40);
        }

        // Server select fills the screen; down its left, clear of the avatar customization, sit the display name field,
        // the server tiles (ServerTiles), the join button and the log out button.
        internal static void ServerSelect(ServerSelectView view)
        {
            Wiring.Stretch(view);
            Reachable((Component)Wiring.Get(view, "usernameInputField"), 0.2f, 0.85f, 400, 60);
            Reachable((Component)Wiring.Get(view, "joinServerButton"), 0.2f, 0.3f, 400, 60);
            Reachable((Component)Wiring.Get(view, "logoutButton"), 0.2f, 0.15f, 200, 50);
        }

        // The tiles, copies of the seed, stack in its parent's list under the display name field, each an image to click
        // with its server's name on it.
        internal static void ServerTiles(Component seed)
        {
            Place(seed.transform.parent.gameObject.AddComponent<VerticalLayoutGroup>(), 0.2f, 0.6f, 400, 300);
            Size(seed, 400, 80);
            seed.gameObject.AddComponent<Image>();
            OwnTexts(seed.gameObject);
        }

        // The avatar customization as its prefab lays it out on the right of the screen: the category row at the top, the
        // group row under it, the scroll view with a divider (its text) and a grid of item toggles per group, the colour
        // swatches under it and the randomize, reset and save buttons at the bottom. Every toggle has an image to click;
        // the category and group rows' toggles are in their rows' groups, a grid's item toggles in the grid's own.
        // It starts hidden: each view sets it up, then shows it (Server Select at once, the session from the panel's name).
        internal static void Customization(AvatarCustomizationUI ui)
        {
            Place(ui, 0.65f, 0.45f, 1000, 800);
            var categories = (Component)Wiring.Get(ui, "categorySelectionUI");
            Place(categories, 0.5f, 0.95f, 900, 80);
            var categoryUI = (AvatarCategoryUI)Wiring.Get(ui, "categoryUI");
            Place(categoryUI, 0.5f, 0.5f, 900, 560);
            var groups = (Component)Wiring.Get(categoryUI, "subCategorySelectionUI");
            Place(groups, 0.5f, 0.95f, 900, 60);
            var scroll = (ScrollRect)Wiring.Get(categoryUI, "scrollRect");
            Place(scroll, 0.5f, 0.45f, 900, 480);
            Wiring.Stretch(scroll.content);
            var list = scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
            var sub = (AvatarSubCategoryUI)Wiring.Get(categoryUI, "subCategorySeed");
            sub.transform.SetParent(scroll.content, false);
            var column = sub.gameObject.AddComponent<VerticalLayoutGroup>();
            var divider = (GameObject)Wiring.Get(sub, "dividerSeed");
            divider.AddComponent<TextMeshProUGUI>().raycastTarget = false;
            var grid = ((GameObject)Wiring.Get(sub, "gridSeed")).AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(80, 80);
            var items = grid.gameObject.AddComponent<ToggleGroup>();
            items.allowSwitchOff = true; // a look may have none of a grid's items
            Group(Wiring.Child<DataSelectionToggle>(grid.transform, "Item"), items);
            foreach (var row in new[] { categories, groups }) Group((DataSelectionToggle)Wiring.Get(row, "seed"), (ToggleGroup)Wiring.Get(row, "toggleGroup"));
            // The palettes share the colour row's swatch seed.
            var colors = (Component)Wiring.Get(ui, "colorSelectionUI");
            Place(colors, 0.5f, 0.12f, 900, 60);
            foreach (var palette in colors.GetComponentsInChildren<ColorSelectionCategoryUI>(true))
            {
                UnityEngine.Object.DestroyImmediate(((Component)Wiring.Get(palette, "seed")).gameObject);
                Wiring.Set(palette, "seed", Wiring.Get(colors, "seed"));
            }
            foreach (var layout in new HorizontalOrVerticalLayoutGroup[] { categories.gameObject.AddComponent<HorizontalLayoutGroup>(),
                groups.gameObject.AddComponent<HorizontalLayoutGroup>(), list, column, colors.gameObject.AddComponent<HorizontalLayoutGroup>() })
                layout.childForceExpandWidth = layout.childForceExpandHeight = false;
            foreach (var toggle in ui.GetComponentsInChildren<DataSelectionToggle>(true))
            {
                Size(toggle, 80, 80);
                ((Graphic)Wiring.Get(toggle, "iconImage")).raycastTarget = false;
                Reachable((Component)Wiring.Get(toggle, "toggle"), 0.5f, 0.5f, 80, 80);
            }
            foreach (var swatch in ui.GetComponentsInChildren<AvatarColorSelectionItemUI>(true))
            {
                Size(swatch, 50, 50);
                foreach (var image in swatch.GetComponentsInChildren<Graphic>(true)) image.raycastTarget = false;
                Reachable((Component)Wiring.Get(swatch, "toggle"), 0.5f, 0.5f, 50, 50);
            }
            float x = 0;
            foreach (var button in new[] { "randomizeButton", "resetButton", "saveButton" }) Reachable((Component)Wiring.Get(ui, button), x += 0.25f, 0.03f, 200, 50);
            ui.gameObject.SetActive(false);
        }

        static void Group(DataSelectionToggle item, ToggleGroup group) => Wiring.Set(Wiring.Get(item, "toggle"), "m_Group", group);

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
