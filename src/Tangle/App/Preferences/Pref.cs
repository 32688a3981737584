using System;

namespace Tangle.App.Preferences
{
    /// <summary>
    /// A strongly typed serializable type with notification on value change
    /// </summary>
    /// <typeparam name="T">Type of preference</typeparam>
    public class Pref<T> : IPref<T>
    {
        #region IPref Interface
        public event Action<T> PrefChanged;
        public string PrefKey { get; protected set; }
        public T DefaultValue { get; protected set; }
        #endregion

        #region Data Members
        protected IPreferencesHandler PreferencesHandler;
        #endregion

        #region Creation and Destruction Methods
        /// <summary>
        /// Creates a new pref to be stored between sessions.
        /// </summary>
        /// <param name="prefKey">Store this Pref in Json with this key.</param>
        /// <param name="defaultValue">Value stored when no alternative value was provided via the Constructor or SetValue().</param>
        /// <param name="preferencesHandler">The handler to call when in charge of saving and retrieving this pref.</param>
        /// <param name="saveBetweenSessions">When false, don't save preferences to disk after session ends.</param>
        public Pref(string prefKey, T defaultValue, IPreferencesHandler preferencesHandler, bool saveBetweenSessions = true)
        {
            // The handler is set first because the constructor below may already save through it.
            PreferencesHandler = preferencesHandler;
            PrefKey = prefKey;
            DefaultValue = defaultValue;

            // Cancel loading existing saved prefs when device should start fresh between sessions.
            if (!saveBetweenSessions)
                PreferencesHandler.SavePrefToken(this, defaultValue);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Stores Pref value in serialized form for retrieval between sessions.
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(T value)
        {
            // Comparing with the stored value keeps PrefChanged from firing when nothing changes.
            // GetValue may itself write the default on first use.
            if (Equals(GetValue(), value))
                return;

            PreferencesHandler.SavePrefToken(this, value);
            // Listeners are told only after the save, so reading the pref inside the handler
            // returns the new value.
            InvokePrefChanged(value);
        }

        protected void InvokePrefChanged(T value)
        {
            PrefChanged?.Invoke(value);
        }

        public virtual T GetValue()
        {
            return PreferencesHandler.LoadPrefToken(this);
        }
        #endregion
    }
}
