using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Tangle.App.Preferences
{
    /// <summary>
    /// Preferences live in one JSON document held by JsonStorage; every pref is found by its
    /// PrefKey, so two prefs sharing a key overwrite each other.
    /// </summary>
    public class JsonPreferences : IPreferencesHandler
    {
        private readonly JsonStorage Storage;

        public JsonPreferences(ITangleLogger logger, string storageDirectory, string fileName, string appVersion)
        {
            Storage = new JsonStorage(
                new CachedTextFile(new TextFile(storageDirectory, fileName), true), logger);
            // Runs on every construction, so the stored "version" token is always rewritten to
            // "1.0.0" whatever appVersion is passed.
            UpdateAppVersion(appVersion);
        }

        private void UpdateAppVersion(string appVersion)
        {
            /*
             * Currently not implemented. When it becomes relevant to serialize or de-serialize
             * saved preference files, this method should update the json with a new appVersion
             */
            SaveTokenToJson<string>("version", "1.0.0");
        }

        private string GetCurrentSavedVersion()
        {
            return LoadTokenFromKey<string>("version");
        }

        public void SavePrefToken<T>(IPref<T> pref, T value)
        {
            this.SaveTokenToJson(pref.PrefKey, value);
        }
        public void SavePrefObject<T>(IPref<T> pref, JObject value)
        {
            SaveObjectToJson(pref.PrefKey, value);
        }

        private void SaveTokenToJson<T>(string key, T value)
        {
            // Looks the key up first so a save never adds a second token under the same key.
            Storage.jsonArray = JsonUtilities.GetTokenFromArray(Storage.jsonArray, key) == null
                ? JsonUtilities.AddTokenToJson(Storage.jsonArray, key, value) // If no token exists with key, create one.
                : JsonUtilities.OverwriteTokenInJson(Storage.jsonArray, key, value); // Token exists with key already, so simply overwrite it.
        }

        private void SaveObjectToJson(string key, JObject jObject)
        {
            // Both branches store the JObject under its key.
            Storage.jsonArray = JsonUtilities.GetObjectFromArray(Storage.jsonArray, key) == null
                ? JsonUtilities.AddTokenToJson(Storage.jsonArray, key, jObject) // If no token exists with key, create one.
                : JsonUtilities.OverwriteObjectInJson(Storage.jsonArray, key, jObject); // Token exists with key already, so simply overwrite it.
        }

        public void SaveDictionary<TK, TV>(DictionaryPref<TK, TV> dictionaryPref, Dictionary<TK, TV> dictionaryValue)
        {
            // Convert dictionary value to JObject for storage.
            SavePrefObject(dictionaryPref, JObject.FromObject(dictionaryValue));
        }

        /// <summary>
        /// Reading has a side effect: a missing key is written with the default, so the default is
        /// persisted on first read.
        /// </summary>
        public T LoadPrefToken<T>(IPref<T> pref)
        {
            // No current val exists. Save default.
            if (!Storage.HasKey(pref.PrefKey))
                SaveTokenToJson(pref.PrefKey, pref.DefaultValue);

            // Load and return token value.
            return LoadTokenFromKey<T>(pref.PrefKey);
        }

        /// <summary>
        /// A missing key is seeded through SaveTokenToJson with the default value, the same path as
        /// plain tokens.
        /// </summary>
        public JObject LoadPrefObject<T>(IPref<T> pref)
        {
            // No current val exists, save default.
            if (!Storage.HasKey(pref.PrefKey))
                SaveTokenToJson(pref.PrefKey, pref.DefaultValue);

            // Load and return token value
            return LoadObjectFromKey(pref.PrefKey);
        }

        public Dictionary<TK, TV> LoadDictionary<TK, TV>(DictionaryPref<TK, TV> dictionaryPref)
        {
            // Load JObject from file.
            JObject jObject = LoadPrefObject(dictionaryPref);

            // Convert back to dictionary.
            return jObject.SelectToken(dictionaryPref.PrefKey)?.ToObject<Dictionary<TK, TV>>();
        }

        private T LoadTokenFromKey<T>(string key)
        {
            // Throws if the key is absent, because Value is called on a null token; callers reach
            // this only after HasKey has been checked or the key has just been saved.
            return JsonUtilities.GetTokenFromArray(Storage.jsonArray, key).Value<T>();
        }

        private JObject LoadObjectFromKey(string key)
        {
            return JsonUtilities.GetObjectFromArray(Storage.jsonArray, key);
        }

        public void DeletePreferenceFile()
        {
            Storage.Delete();
        }

        public void Dispose()
        {
            Storage.Dispose();
        }
    }
}
