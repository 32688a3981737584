// The assets the code loads by name (Resources, Addressables) that a build would carry. Missing art
// and sound are blank placeholders; data files ship in the numbered folders and are loaded as text.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Tangle.App.Services.AudioFX;
using Tangle.UI;
using JalroLix.Core.Unity;
using JalroLix.Style;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Tangle.Player
{
    public static class Assets
    {
        public static void Register()
        {
            Resources.Register("audio config", AudioConfig());
            Wiring.Defaults[typeof(Style)] = DesignPalette;
            var folder = Path.Combine(AppContext.BaseDirectory, "Addressables");
            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, "*.json"))
                    Addressables.Register(Path.GetFileNameWithoutExtension(file), new TextAsset(File.ReadAllText(file)));
        }

        // The design system's colours ("red-normal" ...), which the style components that colour rooms,
        // stickies and links look up by name; plain hues stand in for the art's shades.
        static object DesignPalette()
        {
            var colors = new[] { Color.red, new Color(1f, 0.5f, 0f), new Color(1f, 0.9f, 0f), Color.green, new Color(0f, 0.6f, 0.6f), new Color(0.3f, 0.5f, 1f), new Color(0.5f, 0f, 1f), new Color(1f, 0.4f, 0.7f) };
            var properties = new StyleProperties();
            foreach (var (design, color) in Enum.GetValues(typeof(DesignSystemColor)).Cast<DesignSystemColor>().Zip(colors))
            {
                var property = new ColorProperty();
                Wiring.Set(property, "id", new PropertyID(design.ToString().ToLower() + "-normal"));
                Wiring.Set(property, "value", color);
                properties.Add(property);
            }
            var style = new Style();
            Wiring.Set(style, "properties", properties);
            return style;
        }

        // One silent cue on the UI bus for every sound key the app plays.
        static AudioConfig AudioConfig()
        {
            var bus = Loaded<AudioBus>(b => b.AudioSettingsGroup = AudioSettingsGroupType.UI);
            var keys = typeof(AudioKey).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (AudioKey)f.GetValue(null));
            var bank = Loaded<SoundBank>(b =>
            {
                foreach (var key in keys)
                    b.Entries.Add(new SoundBankEntry(key.Key, Loaded<SoundCue>(c =>
                    {
                        c.Clip = AudioClip.Create(key.Key, 4800, 1, 48000, false);
                        Wiring.Set(c, "_bus", bus);
                    })));
            });
            return Loaded<AudioConfig>(c => c.GlobalSoundBank = bank);
        }

        // An asset as loaded from its file: authored fields first, then Awake/OnEnable see them.
        static T Loaded<T>(Action<T> author) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            author(asset);
            return Object.Instantiate(asset);
        }
    }
}
