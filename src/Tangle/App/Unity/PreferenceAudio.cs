using System;
using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Applies the sound effect preferences to the sound effect service: whether effects play at
    /// all and at which volume, now and whenever either preference changes.
    /// </summary>
    public class PreferenceAudio : IDisposable
    {
        private readonly IPreferencesProvider _preferences;
        private readonly IAudioFXService _fx;

        public PreferenceAudio(IPreferencesProvider preferences, IAudioFXService fx)
        {
            _preferences = preferences;
            _fx = fx;

            OnAudioFXEnabledChanged(_preferences.AudioFXEnabled.GetValue());
            OnAudioFXLevelChanged(_preferences.AudioFXLevel.GetValue());
            _preferences.AudioFXEnabled.PrefChanged += OnAudioFXEnabledChanged;
            _preferences.AudioFXLevel.PrefChanged += OnAudioFXLevelChanged;
        }

        public void Dispose()
        {
            _preferences.AudioFXEnabled.PrefChanged -= OnAudioFXEnabledChanged;
            _preferences.AudioFXLevel.PrefChanged -= OnAudioFXLevelChanged;
        }

        private void OnAudioFXEnabledChanged(bool enabled) => _fx.CanPlayAudio = enabled;

        private void OnAudioFXLevelChanged(float level) => _fx.UIVolume = level;
    }
}
