using System;
using System.Collections.Generic;

namespace Tangle.App.Preferences
{
    /// <summary>
    /// A preference holding a dictionary, saved whole on each change; DictionaryContentsChanged
    /// names the entry set by AddOrChange or the indexer.
    /// </summary>
    public class DictionaryPref<TK, TV> : IPref<Dictionary<TK, TV>>
    {
        public event Action<Dictionary<TK, TV>> PrefChanged;
        public event Action<TK, TV> DictionaryContentsChanged;

        public string PrefKey { get; }
        public Dictionary<TK, TV> DefaultValue { get; }

        private readonly IPreferencesHandler _preferencesHandler;

        public DictionaryPref(string prefKey, Dictionary<TK, TV> defaultValue, IPreferencesHandler preferencesHandler)
        {
            PrefKey = prefKey;
            DefaultValue = defaultValue;
            _preferencesHandler = preferencesHandler;
        }

        /// <summary>A copy of the stored dictionary; change it through SetValue or the entry methods.</summary>
        public Dictionary<TK, TV> GetValue() => _preferencesHandler.LoadDictionary(this) ?? new Dictionary<TK, TV>(DefaultValue);

        public void SetValue(Dictionary<TK, TV> value)
        {
            _preferencesHandler.SaveDictionary(this, value);
            PrefChanged?.Invoke(value);
        }

        public bool TryGetValue(TK key, out TV value) => GetValue().TryGetValue(key, out value);

        public TV this[TK key]
        {
            get => GetValue()[key];
            set => AddOrChange(key, value);
        }

        public void AddOrChange(TK key, TV value)
        {
            var dictionary = GetValue();
            dictionary[key] = value;
            SetValue(dictionary);
            DictionaryContentsChanged?.Invoke(key, value);
        }

        public void Remove(TK key)
        {
            var dictionary = GetValue();
            if (dictionary.Remove(key)) SetValue(dictionary);
        }
    }
}
