// The assets the realtime and avatar code loads by name that a build would carry: the Resources
// RealtimeLoadData_* each provider loads (the Realtime root prefab it instantiates into its feature
// scene, and the app settings given to it), and blank art for every address the shipped avatar data
// (src/Tangle/Avatar/Unity/Addressables/*.json) or the avatar code's defaults name; the layers they leave
// empty need none; the head shape with its reaction slots (Slots); and the confetti prefab the effects handler loads.
using System;
using System.Linq;
using Normal.Realtime;
using Tangle.Avatar.Unity;
using Tangle.CommonRealtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Tangle.Player
{
    public static class RealtimeAssets
    {
        static readonly string[] Features = { "CursorState", "Messages", "Movement", "OnlineUserCount", "UserPanelState", "AvatarStates" };

        // Those of the data, then those the avatar code itself defaults to.
        static readonly string[] Sprites =
        {
            "Background/Background_01.png", "Fingies/Atlas_Fingies.png[Fill]", "Fingies/Atlas_Fingies.png[Outline]",
            "Fingies/Atlas_Fingies.png[Dropshadow]", "Hair/Atlas_Hair_01.png[Hair_01_Main]", "Icons/Category_Body.png", "Icons/Category_Clothes.png",
            "Apparel/Atlas_Apparel_01.png[Apparel_01_Scalable_Color]", "Apparel/Atlas_Apparel_01.png[Apparel_01_Arm1_Color]",
            "Apparel/Atlas_Apparel_01.png[Apparel_01_Arm2_Color]", "Eyebrows/Atlas_Eyebrow_03.png[Eyebrow_03]", "Eyes/Atlas_Eyes_01.png[Eyes_01_Iris]",
            "Thumbnails/Head_01.png", "Thumbnails/Eyes_01.png", "Thumbnails/Hair_00.png", "Thumbnails/Hair_01.png", "Thumbnails/Apparel_01.png", "Thumbnails/Headwear_01.png",
        };

        public static void Register()
        {
            // Prefabs live active under an inactive holder that outlives the scenes.
            var prefabs = new GameObject("Realtime and avatar prefabs");
            prefabs.SetActive(false);
            Object.DontDestroyOnLoad(prefabs);
            GameObject Prefab(string name)
            {
                var go = new GameObject(name);
                go.transform.SetParent(prefabs.transform, false);
                return go;
            }

            foreach (var feature in Features)
            {
                var loadData = ScriptableObject.CreateInstance<RealtimeLoadDataScriptableObject>();
                loadData.realtimeRootPrefab = Prefab("Realtime_" + feature).AddComponent<Realtime>();
                loadData.normalAppSettings = ScriptableObject.CreateInstance<NormcoreAppSettings>();
                Resources.Register("RealtimeLoadData_" + feature, loadData);
            }

            // FXHandler's confetti (no remote configuration names another): a blank burst that plays once.
            var confetti = Prefab("ConfettiFX");
            var burst = confetti.AddComponent<ParticleSystem>().main;
            burst.loop = false;
            Resources.Register("ConfettiFX", confetti);

            Addressables.Register("Body/Body_03.prefab", Prefab("Body_03"));
            var head = Prefab("HeadShape_01");
            Slots(Wiring.Add<AvatarReactionSlotContainer>(head));
            Addressables.Register("Head/HeadShape_01.prefab", head);
            Addressables.Register("SkinColorPalette/SkinColorPalette_01.asset", ScriptableObject.CreateInstance<AvatarSkintonePalette>());
            Addressables.Register("HairColorPalette/HairColorPalette_01.asset", ScriptableObject.CreateInstance<AvatarHairtonePalette>());
            Addressables.Register("EyeColorPalette/EyeColorPalette_01.asset", ScriptableObject.CreateInstance<AvatarColorSelectionPalette>());
            Addressables.Register("BgColorPalette/BgColorPalette_00.asset", ScriptableObject.CreateInstance<AvatarBgColorPalette>());
            Addressables.Register("ApparelColorPalette/ApparelColorPalette_01.asset", ScriptableObject.CreateInstance<AvatarApparelColorPalette>());
            var blank = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            foreach (var address in Sprites) Addressables.Register(address, blank);
        }

        // A head's reaction slots, one for each reaction (Neutral, where every reset ends, among them): each switches on a
        // blank placeholder of its own, the face it shows, and all but Neutral's switch off Neutral's, the face at rest.
        internal static void Slots(AvatarReactionSlotContainer head)
        {
            GameObject Face(Reaction reaction)
            {
                var face = new GameObject(reaction.ToString());
                face.transform.SetParent(head.transform, false);
                face.SetActive(reaction == Reaction.Neutral);
                return face;
            }
            var rest = Face(Reaction.Neutral);
            Wiring.Set(head, "avatarReactions", Enum.GetValues(typeof(Reaction)).Cast<Reaction>().Select(r => new AvatarReactionSlot
            {
                AvatarReaction = r, EnableObjects = new[] { r == Reaction.Neutral ? rest : Face(r) },
                DisableObjects = r == Reaction.Neutral ? new GameObject[0] : new[] { rest }, Particles = new ParticleSystem[0],
            }).ToList());
        }
    }
}
