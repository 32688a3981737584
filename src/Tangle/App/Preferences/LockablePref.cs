namespace Tangle.App.Preferences
{
    /// <summary>
    /// Provides a Pref object that can be updated based on external conditions at any time.
    /// This object will use a ValidationFunction to compare the value to save with its desired value,
    /// then save/return the validated value in place of the what is provided.
    /// </summary>
    public class LockablePref<T> : Pref<T>
    {
        public delegate T ValidatorFunction(T value);

        private readonly ValidatorFunction _validator;

        /// <summary>
        /// validator runs on every SetValue, including Revalidate, and its result, not the caller's
        /// value, is what gets stored.
        /// </summary>
        public LockablePref(string prefKey, T defaultValue, IPreferencesHandler preferencesHandler,
            ValidatorFunction validator, bool saveBetweenSessions = true) :
            base(prefKey, defaultValue, preferencesHandler, saveBetweenSessions)
        {
            _validator = validator;
        }

        /// <summary>
        /// Saves a validated value to the preferences in place of the provided value
        /// </summary>
        public override void SetValue(T value)
        {
            // The validator may return a value other than the one given; for example a rule
            // "allowed && value" turns true into false while not allowed.
            T validated = _validator(value);
            base.SetValue(validated);
        }

        /// <summary>
        /// Revalidates the current value. Call this after setting stored variables that affect validation
        /// </summary>
        public void Revalidate()
        {
            // Feeds the stored value back through the validator so a value that is no longer
            // allowed is replaced. The base SetValue skips saving and the event when the result is
            // unchanged.
            SetValue(GetValue());
        }
    }
}
