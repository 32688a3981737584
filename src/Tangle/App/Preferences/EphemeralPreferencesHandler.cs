/*
 * Holds preferences in a dictionary of JSON tokens keyed by each preference's PrefKey. Saves
 * convert the value to a token. Loads read the token, storing the default first if it is missing,
 * and return a deep copy converted back to the requested type.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Tangle.App.Preferences
{
    /// <summary>
    /// Keeps preferences in memory only, for a client whose settings must not touch the user's
    /// saved ones (a puppet); everything is gone when it is dropped.
    /// </summary>
    public class EphemeralPreferencesHandler : IPreferencesHandler
    {
        private readonly Dictionary<string, JToken> _values = new Dictionary<string, JToken>();

        public EphemeralPreferencesHandler(string appVersion)
        {
            // The version entry is seeded here and is lost if DeletePreferenceFile clears the
            // dictionary.
            _values["version"] = appVersion;
        }

        public void SavePrefToken<T>(IPref<T> pref, T value) => _values[pref.PrefKey] = JsonUtilities.ToToken(value);
        public void SavePrefObject<T>(IPref<T> pref, JObject value) => _values[pref.PrefKey] = value;
        public void SaveDictionary<TK, TV>(DictionaryPref<TK, TV> dictionaryPref, Dictionary<TK, TV> dictionaryValue) =>
            _values[dictionaryPref.PrefKey] = JObject.FromObject(dictionaryValue);

        public T LoadPrefToken<T>(IPref<T> pref) => Load(pref).ToObject<T>();
        /// <summary>
        /// Wraps the value under its key, so for a key "uiScale" holding 1.5 the result is
        /// {"uiScale": 1.5}.
        /// </summary>
        public JObject LoadPrefObject<T>(IPref<T> pref) => new JObject { [pref.PrefKey] = Load(pref) };
        public Dictionary<TK, TV> LoadDictionary<TK, TV>(DictionaryPref<TK, TV> dictionaryPref) => Load(dictionaryPref).ToObject<Dictionary<TK, TV>>();

        public void DeletePreferenceFile() => _values.Clear();

        public void Dispose()
        {
        }

        private JToken Load<T>(IPref<T> pref)
        {
            if (!_values.TryGetValue(pref.PrefKey, out var value))
                _values[pref.PrefKey] = value = JsonUtilities.ToToken(pref.DefaultValue);
            // Returns a copy, so a caller that edits the returned token or object never changes
            // the stored value.
            return value.DeepClone();
        }
    }
}
