// The Session scene's world as its objects and prefabs hold it: the entity system with its controls, holding the
// entity container; the effect container, the background, the four entity prefabs with their factories, and the smart
// URL input field. Wiring fills the references; on top of that each part gets what the code finds by itself:
// an entity's own installers (on the root, or on a child context for a room's parts), a colour picker's
// toggles, the design colours every style maps to, style sizes, texts where the field's type is abstract,
// each entity's hit graphic and colliders kept to its size, and the stylables' colour bindings; what is clicked
// (a sticky's delete button and colour toggles, a link card's open-link hot spot, title and address editors, hover
// buttons, colour toggles and a video's play button, a room's name, name field, door and edit controls) has an image
// for the pointer to hit and a place of its own.
using System;
using System.Linq;
using System.Reflection;
using JalroLix.Core.Unity;
using JalroLix.Style;
using Tangle.App.Unity;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Entities.Controls;
using Tangle.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;
using Object = UnityEngine.Object;

namespace Tangle.Player
{
    public static class SessionWorld
    {
        static readonly Color[] Colors = { new Color(1, 0, 0), new Color(1, 0.5f, 0), new Color(1, 1, 0), new Color(0, 1, 0),
            new Color(0, 0.5f, 0.5f), new Color(0, 0, 1), new Color(0.5f, 0, 1), new Color(1, 0.7f, 0.9f) }; // by DesignSystemColor
        static Transform s_Templates; // the prefabs of the world being built
        const int ResizeLayer = 8; // the layer of the entities' edges, which Resize's layer mask hit-tests
        const float Top = 1.05f; // a room's controls: along its top, above its edge

        // Builds the world under the session root; returns its installers for the scene's context. Box selection
        // observes the world itself, as pan and zoom do (SessionScreen.Viewport), and so gets the drags over the
        // background that pan gets too.
        public static MonoInstaller[] Build(Transform sessionRoot)
        {
            s_Templates = new GameObject("World templates").transform;
            s_Templates.gameObject.SetActive(false);
            Object.DontDestroyOnLoad(s_Templates.gameObject);
            var world = new GameObject("World", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.GraphicRaycaster));
            world.transform.SetParent(sessionRoot, false);
            world.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            var installer = Add<WorldInstaller>(world, ("stickyEntityPrefab", Sticky()), ("roomEntityPrefab", Room()),
                ("imageEntityPrefab", Image()), ("smartUrlEntityPrefab", SmartUrl()));
            ((RectTransform)((Component)Wiring.Get(installer, "worldBackground")).transform).sizeDelta = new Vector2(20000, 20000);
            var entities = ((Transform)Wiring.Get(installer, "entityContainer")).gameObject;
            var background = ((Component)Wiring.Get(installer, "worldBackground")).gameObject;
            background.transform.SetAsFirstSibling(); // drawn behind the entities
            var system = ((Component)Wiring.Get(installer, "entitySystem")).gameObject;
            entities.transform.SetParent(system.transform, false); // a right click on an entity finds the selection menu items among its parents
            var blocker = new GameObject("Resizing input blocker", typeof(RectTransform));
            blocker.transform.SetParent(world.transform, false);
            ((RectTransform)blocker.transform).sizeDelta = new Vector2(20000, 20000); // over the whole world, to take the drag
            blocker.AddComponent<UnityEngine.UI.Image>().color = Color.clear;
            blocker.SetActive(false);
            Add<Selection>(system, ("inputTarget", entities));
            Add<Movement>(system, ("inputTarget", entities));
            Add<BoxSelection>(system, ("backgroundInputTarget", world)); // drags over the world that no entity takes, as pan's
            Add<Deselection>(system, ("backgroundInputTarget", background));
            Add<Resize>(system, ("inputTarget", blocker), ("resizingInputBlocker", blocker), ("layerMask", new LayerMask { value = 1 << ResizeLayer }));
            Add<EntitySelectionContextMenuItems>(system);
            Wiring.Add<Tangle.App.Unity.SessionWorld>(world);
            var input = Prefab<SmartUrlInputField>("SmartUrlInputField");
            Wiring.Child<TMP_InputField>(input.transform);
            Wiring.Add<ClickOffEvent>(input.gameObject);
            var urls = Add<SmartUrlFactoryInstaller>(world, ("smartUrlInputFieldPrefab", input));
            foreach (var root in new[] { world, s_Templates.gameObject })
            {
                StylesAndTexts(root);
                AppLayers.Localize(root, "Session");
                foreach (var picker in root.GetComponentsInChildren<EditEntityColorUI>(true)) Wiring.Set(picker, "paletteToggles", Palette(picker.transform, 36));
                foreach (var picker in root.GetComponentsInChildren<EditRoomColorUI>(true))
                    Wiring.Set(picker, "roomPaletteToggles", Palette(((GameObject)Wiring.Get(picker, "paletteContainerGameObject")).transform, 50));
                foreach (var owner in root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c is StickyEntity || c is SmartUrlLoader || c is SmartUrlInputField || c is SmartUrlUI))
                    Stylables(owner);
            }
            return new MonoInstaller[] { installer, urls };
        }

        // Its text field sits in the canvas group that keeps it from taking clicks until editing begins, with
        // its text area as large as the sticky; the stylable's graphic is its background (see Stylables). Drawn
        // over the text: the author's name along its foot, the delete button in its top right corner, and the
        // colour editor (shown while it is selected) a row of toggles under it.
        static StickyEntity Sticky()
        {
            var sticky = Prefab<StickyEntity>("Sticky");
            ((RectTransform)sticky.transform).sizeDelta = new Vector2(300, 300);
            var meta = Wiring.Child<StickyMetaDataUI>(sticky.transform);
            AppLayers.Place(meta, 0.5f, 0.08f, 280, 30);
            Wiring.Stretch((Component)Wiring.Get(meta, "authorName"));
            var input = (TMP_InputField)Wiring.Get(sticky, "inputField");
            input.transform.SetParent(((Component)Wiring.Get(sticky, "inputFieldCanvasGroup")).transform, false);
            if (!input.textComponent) input.textComponent = Wiring.Child<TextMeshProUGUI>(input.transform);
            for (var t = input.textComponent.transform; t != sticky.transform; t = t.parent) Wiring.Stretch(t);
            AppLayers.Reachable((Component)Wiring.Get(sticky, "deleteButton"), 0.92f, 0.92f, 40, 40);
            UnderFoot((Component)Wiring.Get(sticky, "editEntityColorUI"));
            HitBox(sticky, false);
            return sticky;
        }

        // A room's parts that take RoomInstaller's bindings (its name label) sit under a child context. Along the
        // top of the room, above its edge: the name (a tab to click, which opens the edit mode) on the left and the
        // door's button on the right; in the edit mode the name field takes the name's place, followed by the
        // palette toggle, the delete, cancel and confirm buttons, and the palette (shown by its toggle) is a row of
        // toggles just inside the room's top. All of them are drawn over the user panels' grid.
        static RoomEntity Room()
        {
            var room = Prefab<RoomEntity>("Room");
            ((RectTransform)room.transform).sizeDelta = new Vector2(800, 600); // its user panels' grid lays out in it
            var context = new GameObject("Room context", typeof(RectTransform));
            context.transform.SetParent(room.transform, false);
            context.AddComponent<GameObjectContext>().Installers = new MonoInstaller[] { Wiring.Add<RoomInstaller>(context) };
            var name = (RoomNameUI)Wiring.Get(context.GetComponent<RoomInstaller>(), "roomNameUI");
            AppLayers.Reachable(name, 0.2f, Top, 300, 50);
            var label = (TMP_Text)Wiring.Get(name, "roomLabel");
            Wiring.Stretch(label);
            label.raycastTarget = false;
            var edit = (RoomEdit)Wiring.Get(room, "roomEdit");
            edit.transform.SetParent(context.transform, false);
            var door = (Component)Wiring.Get(room, "roomDoorUI");
            door.transform.SetParent(context.transform, false);
            AppLayers.Reachable((Component)Wiring.Get(door, "button"), 0.95f, Top, 60, 50);
            Wiring.Set(door, "toggleDoorShortcut", InputActionReference.Create(new TangleActions().Session.ToggleDoorState)); // its tooltip names the key
            var editing = ((GameObject)Wiring.Get(edit, "roomEditContainer")).transform;
            var field = Wiring.Child<EditRoomName>(editing);
            AppLayers.Place(field, 0.2f, Top, 300, 50);
            AppLayers.Reachable((Component)Wiring.Get(field, "roomNameInputField"), 0.5f, 0.5f, 300, 50);
            var colours = Add<EditRoomColorUI>(editing.gameObject, ("room", room));
            AppLayers.Reachable((Component)Wiring.Get(colours, "paletteToggle"), 0.45f, Top, 50, 50);
            var palette = (GameObject)Wiring.Get(colours, "paletteContainerGameObject");
            AppLayers.Place(palette.transform, 0.5f, 0.94f, 400, 50);
            palette.SetActive(false); // shown by its toggle
            var delete = Wiring.Child<DeleteRoomUI>(editing);
            AppLayers.Reachable((Component)Wiring.Get(delete, "deleteButton"), 0.6f, Top, 50, 50);
            AppLayers.Reachable((Component)Wiring.Get(edit, "cancelButton"), 0.72f, Top, 50, 50);
            AppLayers.Reachable((Component)Wiring.Get(edit, "confirmButton"), 0.8f, Top, 50, 50);
            foreach (var t in new[] { edit.transform, editing, delete.transform, door.transform }) Wiring.Stretch(t); // holders over the room, so their controls are placed by its rect
            editing.gameObject.SetActive(false); // shown while editing
            // The user panels lay out in a grid over the room: the layout, its grid and its panels are one object,
            // drawn first.
            var grid = Wiring.Child<UnityEngine.UI.GridLayoutGroup>(context.transform, nameof(RoomLayout));
            grid.transform.SetAsFirstSibling();
            Wiring.Stretch(context.transform);
            Wiring.Stretch(grid.transform);
            Add<RoomLayout>(grid.gameObject, ("grid", grid), ("userPanelContainer", grid.transform));
            var fill = ((UnityEngine.UI.Image[])Wiring.Get(room, "colorTargets"))[0]; // the room's coloured floor
            Underlay(fill.transform);
            HitBox(room, false);
            return room;
        }

        static ImageEntity Image()
        {
            var image = Prefab<ImageEntity>("Image");
            Wiring.Stretch(((Component)Wiring.Get(image, "image")).transform);
            HitBox(image, true);
            return image;
        }

        // Its own installer (the card factory, its model and styles) sits on the root beside the entity.
        static SmartUrlEntity SmartUrl()
        {
            var video = Prefab<SmartUrlVideo>("SmartUrlVideo");
            var player = (LightShaft.Scripts.YoutubePlayer)Wiring.Get(video, "youtubePlayer");
            Wiring.Set(player, "videoPlayer", Wiring.Get(video, "videoPlayer"));
            player.gameObject.AddComponent<LightShaft.Scripts.YoutubeVideoEvents>();
            var entity = Add<SmartUrlEntity>(Prefab<RectTransform>("SmartUrl").gameObject, ("smartUrlLinkPrefab", Card(Prefab<SmartUrlLink>("SmartUrlLink"))),
                ("smartUrlVideoPrefab", Card(video)), ("smartUrlImagePrefab", Card(Prefab<SmartUrlImage>("SmartUrlImage"))));
            Wiring.Add<SmartURLEntityInstaller>(entity.gameObject);
            return entity;
        }

        // A card a link shows as: its background (a stylable, see Stylables), colliders kept to the card's size (an
        // image card's size can be changed), the title (in its container) over the link's address, each with its editor
        // over it (see Editor), and as the sticky's, its colour picker a row of toggles under it, shown while it is edited.
        // A link card's site icon (or its placeholder) is a small square left of its texts, an image card's picture fills
        // it. Over them the open-link hot spot: a clear image in its button across the card (BeginEdit lets the pointer
        // through it to the editors); over that a video card's preview and play button (see Video), and last the hover
        // buttons (see HoverButtons).
        static SmartUrlUI Card(SmartUrlUI card)
        {
            var background = Wiring.Child<Stylable>(card.transform, "Background");
            Underlay(background.transform);
            var edit = (Component)Wiring.Get(card, "smartUrlEditUI");
            Wiring.Stretch(edit);
            var left = card is SmartUrlLink ? 0.3f : 0; // room for a link card's icon
            var title = (Component)Wiring.Get(card, "title");
            var titleContainer = (GameObject)Wiring.Get(card, "titleContainer");
            title.transform.SetParent(titleContainer.transform, false);
            Wiring.Stretch(title);
            Editor(edit, "editTitleUI", titleContainer.transform, title, left, 0.5f, 1);
            var link = (Component)Wiring.Get(card, "link");
            Editor(edit, "editUrlLinkUI", link.transform, link, left, 0, 0.5f);
            var picker = (Component)Wiring.Get(edit, "editEntityColorUI");
            UnderFoot(picker);
            picker.gameObject.SetActive(false);
            var open = (Component)Wiring.Get(card, "openUrlButton");
            var spot = (UnityEngine.UI.Image)Wiring.Get(card, "openUrlHitboxImage");
            spot.transform.SetParent(open.transform, false);
            spot.color = Color.clear;
            Wiring.Stretch(open);
            Wiring.Stretch(spot);
            open.transform.SetAsLastSibling();
            if (card is SmartUrlLink) foreach (var icon in new[] { "icon", "placeholderIconContainer" }) AppLayers.Place(Part(card, icon), left / 2, 0.5f, 24, 24);
            else if (card is SmartUrlImage) Wiring.Stretch(Part(card, "_urlImage"));
            else Video((SmartUrlVideo)card);
            HoverButtons(card);
            HitBox(card, card is SmartUrlImage);
            return card;
        }

        // A serialized part of a card: a component's, or an object's, transform.
        static Transform Part(Component card, string field) => Wiring.Get(card, field) is GameObject go ? go.transform : ((Component)Wiring.Get(card, field)).transform;

        // The clip and its preview fill the card, the clip under the hot spot and the preview over it (the preview takes
        // clicks once the clip plays); the play button, its own object with its canvas group and its image, at the
        // card's centre over the preview; the external-link image in the top left corner.
        static void Video(SmartUrlVideo video)
        {
            Wiring.Stretch(Part(video, "videoImage"));
            var preview = Part(video, "videoPreviewImage");
            Wiring.Stretch(preview);
            preview.SetAsLastSibling();
            var play = new GameObject("Play button", typeof(RectTransform), typeof(CanvasGroup));
            play.transform.SetParent(video.transform, false);
            AppLayers.Place(play.transform, 0.5f, 0.5f, 40, 40);
            Wiring.Set(video, "playButtonCanvasGroup", play.GetComponent<CanvasGroup>());
            var image = Part(video, "playButtonImage");
            image.SetParent(play.transform, false);
            Wiring.Stretch(image);
            AppLayers.Place(Part(video, "externalLinkImage"), 0.12f, 0.88f, 16, 16);
        }

        // The edit and delete buttons (an image card's delete button in its own base) in their container over the card,
        // each an image to click in its top right corner, clear of the resize edges' reach; hidden until the card alone
        // is selected.
        static void HoverButtons(SmartUrlUI card)
        {
            var hover = Part(card, "hoverButtonContainer");
            hover.SetAsLastSibling();
            var delete = hover;
            if (card is SmartUrlImage) (delete = Part(card, "deleteButtonBase")).SetParent(hover, false);
            foreach (var t in new[] { hover, delete }) Wiring.Stretch(t);
            foreach (var (field, holder, x) in new[] { ("deleteButton", delete, -20f), ("editButton", hover, -48f) })
            {
                var button = Part(card, field);
                button.SetParent(holder, false);
                AppLayers.Reachable(button, 1, 1, 24, 24);
                ((RectTransform)button).anchoredPosition = new Vector2(x, -20);
            }
            hover.gameObject.SetActive(false);
        }

        // The text (in its holder, across the card from left to its right edge and from bottom to top, as fractions of its
        // size) with its editor over it: the editor shows that text, a clear graphic over it takes the pointer (hovering
        // shows the border, which lets the pointer through; a click opens the text field, hidden in its container until
        // then), and the placeholder takes the text's place.
        static void Editor(Component edit, string field, Transform holder, Component text, float left, float bottom, float top)
        {
            var editor = (EditSmartUrlContent)Wiring.Get(edit, field);
            foreach (var t in new[] { holder, editor.transform })
            {
                Wiring.Stretch(t);
                (((RectTransform)t).anchorMin, ((RectTransform)t).anchorMax) = (new Vector2(left, bottom), new Vector2(1, top));
            }
            Object.DestroyImmediate(((Component)Wiring.Get(editor, "contentText")).gameObject);
            Wiring.Set(editor, "contentText", text);
            var hover = (GameObject)Wiring.Get(editor, "hoverContainer");
            hover.AddComponent<UnityEngine.UI.Image>().color = Color.clear;
            var border = (UnityEngine.UI.Image)Wiring.Get(editor, "hoverBorderImage");
            var placeholder = (TMP_Text)Wiring.Get(editor, "placeholderText");
            border.raycastTarget = placeholder.raycastTarget = border.enabled = false;
            var editing = (GameObject)Wiring.Get(editor, "editContainer");
            var input = (Component)Wiring.Get(editor, "inputField");
            input.transform.SetParent(editing.transform, false);
            foreach (var part in new Component[] { hover.transform, border, editing.transform, input, placeholder }) Wiring.Stretch(part);
            editing.SetActive(false);
        }

        // An entity's colour picker: a row hung from the entity's foot, whatever its size.
        static void UnderFoot(Component picker)
        {
            AppLayers.Place(picker, 0.5f, 0, 300, 36);
            ((RectTransform)picker.transform).pivot = new Vector2(0.5f, 1);
        }

        // The object's collider kept to its rect (what BoxSelection overlaps), and for a sizable entity its four
        // edges, each a collider kept to a line along the edge on the resize layer (what Resize hit-tests).
        static void HitBox(Component entity, bool edges)
        {
            Wiring.Add<RectCollider>(entity.gameObject);
            if (!edges) return;
            foreach (var (min, max) in new[] { (Vector2.zero, new Vector2(0, 1)), (Vector2.right, Vector2.one), (Vector2.zero, Vector2.right), (new Vector2(0, 1), Vector2.one) })
            {
                var edge = Wiring.Child<RectCollider>(entity.transform, "Resize edge");
                edge.gameObject.layer = ResizeLayer;
                var rect = (RectTransform)edge.transform;
                (rect.anchorMin, rect.anchorMax, rect.sizeDelta) = (min, max, Vector2.zero);
            }
        }

        // Fills the parent, drawn behind the parent's other parts.
        static void Underlay(Transform t)
        {
            Wiring.Stretch(t);
            t.SetAsFirstSibling();
        }

        // Each of the owner's stylables paints its graphic, a background under the owner's other parts, with the
        // colour its style names "normal": its style has no properties of its own and looks it up in the owner's
        // style component, which the code formats with the design colour ("blue-normal"). A card's stylables are those
        // under it, as its installer binds them.
        static void Stylables(Component owner)
        {
            foreach (var stylable in owner is SmartUrlUI ? owner.GetComponentsInChildren<Stylable>(true) : (Stylable[])Wiring.Get(owner, "stylables"))
            {
                var background = Wiring.Add<UnityEngine.UI.Image>(stylable.gameObject);
                Underlay(background.transform);
                var color = new UnityEngine.Events.UnityEvent<Color>();
                color.AddPersistentListener(Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<Color>), background, typeof(UnityEngine.UI.Graphic).GetProperty("color").SetMethod));
                var binding = new ColorBinding();
                Wiring.Set(binding, "id", new PropertyID("normal"));
                Wiring.Set(binding, "binding", color);
                var style = Style();
                ((Ref<IStyle>)Wiring.Get(style, "parent")).Value = (StyleComponent)Wiring.Get(owner, "styleComponent");
                Wiring.Set(stylable, "style", style);
                Wiring.Set(stylable, "bindings", new StyleBindings(new StyleBinding[] { binding }));
            }
        }

        // A colour picker's toggles: one per design colour, side by side along the row, each an image of the given
        // size to click.
        static DesignColorPaletteToggle[] Palette(Transform row, float size)
        {
            var colors = Enum.GetValues(typeof(DesignSystemColor)).Cast<DesignSystemColor>().ToArray();
            return colors.Select((color, i) =>
            {
                var toggle = Add<DesignColorPaletteToggle>(Wiring.Child<RectTransform>(row, color.ToString()).gameObject, ("designSystemColor", color));
                AppLayers.Place(toggle, (i + 0.5f) / colors.Length, 0.5f, size, size);
                AppLayers.Reachable((Component)Wiring.Get(toggle, "toggle"), 0.5f, 0.5f, size, size);
                return toggle;
            }).ToArray();
        }

        // A component with the given references set, its others filled by Wiring.
        static T Add<T>(GameObject go, params (string field, object value)[] set) where T : Component
        {
            var component = go.AddComponent<T>();
            foreach (var (field, value) in set) Wiring.Set(component, field, value);
            return Wiring.Add<T>(go);
        }

        // A prefab: an active object under an inactive holder outside every scene.
        static T Prefab<T>(string name) where T : Component => Wiring.Child<T>(s_Templates, name);

        // Every style holds the design colours, every style size reads 24 from its own style, and every text
        // field left empty (its type, TMP_Text, is abstract) gets a text.
        static void StylesAndTexts(GameObject root)
        {
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
                for (var t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.FieldType == typeof(Style))
                            f.SetValue(component, Style(Enum.GetValues(typeof(DesignSystemColor)).Cast<DesignSystemColor>()
                                .Select(c => Property(new ColorProperty(), c.ToString().ToLower() + "-normal", Colors[(int)c])).ToArray()));
                        else if (f.FieldType == typeof(StylePropertyReference<float>))
                        {
                            var size = new StylePropertyReference<float>();
                            Wiring.Set(size, "id", new PropertyID(f.Name));
                            Wiring.Set(size, "style", Style(Property(new FloatProperty(), f.Name, 24f)));
                            f.SetValue(component, size);
                        }
                        else if (f.FieldType == typeof(TMP_Text) && !(TMP_Text)f.GetValue(component)) f.SetValue(component, Wiring.Child<TextMeshProUGUI>(component.transform));
        }

        static Style Style(params StyleProperty[] properties)
        {
            var style = new Style();
            Wiring.Set(style, "parent", new Ref<IStyle>());
            Wiring.Set(style, "properties", new StyleProperties(properties));
            return style;
        }

        static StyleProperty Property(StyleProperty property, string id, object value)
        {
            Wiring.Set(property, "id", new PropertyID(id));
            Wiring.Set(property, "value", value);
            return property;
        }
    }

    // A box collider kept to its object's rect as the rect changes (a UI object's collider has no size of its own).
    [RequireComponent(typeof(BoxCollider2D))]
    public class RectCollider : MonoBehaviour
    {
        void OnEnable() => Fit();
        void OnRectTransformDimensionsChange() => Fit();

        void Fit()
        {
            var rect = ((RectTransform)transform).rect;
            var box = GetComponent<BoxCollider2D>();
            (box.size, box.offset) = (rect.size, rect.center);
        }
    }
}
