// The Session scene's world as its objects and prefabs hold it: the entity system with its controls, the
// entity and effect containers, the background, the four entity prefabs with their factories, and the smart
// URL input field. Wiring fills the references; on top of that each part gets what the code finds by itself:
// an entity's own installers (on the root, or on a child context for a room's parts), a colour picker's
// toggles, the design colours every style maps to, style sizes, texts where the field's type is abstract,
// and the image's box collider for the resize hit test.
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
using Zenject;
using Object = UnityEngine.Object;

namespace Tangle.Player
{
    public static class SessionWorld
    {
        static readonly Color[] Colors = { new Color(1, 0, 0), new Color(1, 0.5f, 0), new Color(1, 1, 0), new Color(0, 1, 0),
            new Color(0, 0.5f, 0.5f), new Color(0, 0, 1), new Color(0.5f, 0, 1), new Color(1, 0.7f, 0.9f) }; // by DesignSystemColor
        static Transform s_Templates; // the prefabs of the world being built

        // Builds the world under the session root; returns its installers for the scene's context.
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
            var system = ((Component)Wiring.Get(installer, "entitySystem")).gameObject;
            var blocker = new GameObject("Resizing input blocker", typeof(RectTransform));
            blocker.transform.SetParent(world.transform, false);
            blocker.SetActive(false);
            Add<Selection>(system, ("inputTarget", entities));
            Add<Movement>(system, ("inputTarget", entities));
            Add<BoxSelection>(system, ("backgroundInputTarget", background));
            Add<Deselection>(system, ("backgroundInputTarget", background));
            Add<Resize>(system, ("inputTarget", blocker), ("resizingInputBlocker", blocker), ("layerMask", new LayerMask { value = -1 }));
            Wiring.Add<Tangle.App.Unity.SessionWorld>(world);
            var input = Prefab<SmartUrlInputField>("SmartUrlInputField");
            Wiring.Child<TMP_InputField>(input.transform);
            Wiring.Add<ClickOffEvent>(input.gameObject);
            var urls = Add<SmartUrlFactoryInstaller>(world, ("smartUrlInputFieldPrefab", input));
            foreach (var root in new[] { world, s_Templates.gameObject })
            {
                StylesAndTexts(root);
                AppLayers.Localize(root, "Session");
                foreach (var picker in root.GetComponentsInChildren<EditEntityColorUI>(true)) Wiring.Set(picker, "paletteToggles", Palette(picker.transform));
                foreach (var picker in root.GetComponentsInChildren<EditRoomColorUI>(true)) Wiring.Set(picker, "roomPaletteToggles", Palette(picker.transform));
            }
            return new MonoInstaller[] { installer, urls };
        }

        static StickyEntity Sticky()
        {
            var sticky = Prefab<StickyEntity>("Sticky");
            Wiring.Child<StickyMetaDataUI>(sticky.transform);
            return sticky;
        }

        // A room's parts that take RoomInstaller's bindings (its name label) sit under a child context.
        static RoomEntity Room()
        {
            var room = Prefab<RoomEntity>("Room");
            var context = new GameObject("Room context", typeof(RectTransform));
            context.transform.SetParent(room.transform, false);
            context.AddComponent<GameObjectContext>().Installers = new MonoInstaller[] { Wiring.Add<RoomInstaller>(context) };
            var edit = (RoomEdit)Wiring.Get(room, "roomEdit");
            edit.transform.SetParent(context.transform, false);
            ((Component)Wiring.Get(room, "roomDoorUI")).transform.SetParent(context.transform, false);
            var editing = ((GameObject)Wiring.Get(edit, "roomEditContainer")).transform;
            Wiring.Child<EditRoomName>(editing);
            Add<EditRoomColorUI>(editing.gameObject, ("room", room));
            Wiring.Child<DeleteRoomUI>(editing);
            editing.gameObject.SetActive(false); // shown while editing
            Wiring.Child<RoomLayout>(context.transform);
            return room;
        }

        static ImageEntity Image()
        {
            var image = Prefab<ImageEntity>("Image");
            image.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(600, 600); // ImageFactory's size for a picked file
            return image;
        }

        // Its own installer (the card factory, its model and styles) sits on the root beside the entity.
        static SmartUrlEntity SmartUrl()
        {
            var video = Prefab<SmartUrlVideo>("SmartUrlVideo");
            var player = (LightShaft.Scripts.YoutubePlayer)Wiring.Get(video, "youtubePlayer");
            Wiring.Set(player, "videoPlayer", Wiring.Get(video, "videoPlayer"));
            player.gameObject.AddComponent<LightShaft.Scripts.YoutubeVideoEvents>();
            var entity = Add<SmartUrlEntity>(Prefab<RectTransform>("SmartUrl").gameObject, ("smartUrlLinkPrefab", Prefab<SmartUrlLink>("SmartUrlLink")),
                ("smartUrlVideoPrefab", video), ("smartUrlImagePrefab", Prefab<SmartUrlImage>("SmartUrlImage")));
            Wiring.Add<SmartURLEntityInstaller>(entity.gameObject);
            return entity;
        }

        // A colour picker's toggles: one per design colour.
        static DesignColorPaletteToggle[] Palette(Transform picker) => Enum.GetValues(typeof(DesignSystemColor)).Cast<DesignSystemColor>()
            .Select(color => Add<DesignColorPaletteToggle>(Wiring.Child<RectTransform>(picker, color.ToString()).gameObject, ("designSystemColor", color))).ToArray();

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
}
