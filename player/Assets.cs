// The assets the code loads by name (Resources, Addressables) that a build would carry. Missing art
// and sound are blank placeholders; data files ship beside the code under src/ and are loaded as text. The
// string tables (src/Tangle/App/StringTables, one JSON object of key and English text per table) are
// registered as the localization system would load them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Tangle.App.Services.AudioFX;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Object = UnityEngine.Object;

namespace Tangle.Player
{
    public static class Assets
    {
        public static void Register()
        {
            Resources.Register("audio config", AudioConfig());
            Resources.Register("Sentry/SentryOptionsConfiguration", ScriptableObject.CreateInstance<SentryOptionsConfiguration>());
            var folder = Path.Combine(AppContext.BaseDirectory, "Addressables");
            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, "*.json"))
                    Addressables.Register(Path.GetFileNameWithoutExtension(file), new TextAsset(File.ReadAllText(file)));
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StringTables"), "*.json"))
            {
                var table = ScriptableObject.CreateInstance<StringTable>();
                table.TableCollectionName = Path.GetFileNameWithoutExtension(file);
                table.LocaleIdentifier = "en";
                foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))) table.AddEntry(entry.Key, entry.Value);
                LocalizationSettings.StringDatabase.AddTable(table);
            }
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
