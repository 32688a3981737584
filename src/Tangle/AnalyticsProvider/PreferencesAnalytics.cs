/*
 * Forwards changes to media preferences and volume settings to analytics, one event per change.
 * The constructor subscribes five handlers and Dispose removes the same five, so both lists have
 * to be kept in step when a preference is added.
 */
using System;
using Tangle.App.Preferences;

namespace Tangle.AnalyticsProvider
{
    public class PreferencesAnalytics : IDisposable
    {
        private readonly IPreferencesProvider _preferences;
        private readonly IAnalyticsProvider _analytics;

        public PreferencesAnalytics(IPreferencesProvider preferences, IAnalyticsProvider analytics)
        {
            _preferences = preferences;
            _analytics = analytics;
            
            _preferences.MicEnabled.PrefChanged += OnMicEnabledPrefChanged;
            _preferences.VideoEnabled.PrefChanged += OnVideoEnabledPrefChanged;
            _preferences.ScreenSharingEnabled.PrefChanged += OnScreenSharingEnabledPrefChanged;
            _preferences.EnvironmentalVolume.PrefChanged += OnEnvironmentalVolumePrefChanged;
            _preferences.UserVolumesDictionary.DictionaryContentsChanged += OnUserVolumesDictionaryContentsChanged;
        }

        public void Dispose()
        {
            _preferences.MicEnabled.PrefChanged -= OnMicEnabledPrefChanged;
            _preferences.VideoEnabled.PrefChanged -= OnVideoEnabledPrefChanged;
            _preferences.ScreenSharingEnabled.PrefChanged -= OnScreenSharingEnabledPrefChanged;
            _preferences.EnvironmentalVolume.PrefChanged -= OnEnvironmentalVolumePrefChanged;
            _preferences.UserVolumesDictionary.DictionaryContentsChanged -= OnUserVolumesDictionaryContentsChanged;
        }

        private void OnEnvironmentalVolumePrefChanged(float volumePerc)
        {
            // Converts the fraction to a whole percent by truncation, e.g. 0.755 becomes about
            // 75.5 and the cast gives 75; values outside 0 to 1 pass through unclamped.
            int percent = (int) (volumePerc * 100.0f); 
            _analytics.Track(TrackedEvent.EnvironmentalVolume, "volume%", percent.ToString()); 
        }

        private void OnScreenSharingEnabledPrefChanged(bool isScreenSharing)
        {
            // bool.ToString sends the value as "True" or "False".
            _analytics.Track(TrackedEvent.ScreenSharing, "value", isScreenSharing.ToString()); 
        }

        private void OnVideoEnabledPrefChanged(bool isVideoOn)
        {
            _analytics.Track(TrackedEvent.VideoTransmitting, "value", isVideoOn.ToString()); 
        }

        private void OnMicEnabledPrefChanged(bool isMicOn)
        {
            _analytics.Track(TrackedEvent.AudioTransmitting, "value", isMicOn.ToString()); 
        }

        /// <summary>
        /// The dictionary key is ignored, so per-user events carry only the new volume, truncated
        /// to a whole percent the same way as the environmental volume.
        /// </summary>
        private void OnUserVolumesDictionaryContentsChanged(string s, float volumePerc)
        {
            int percent = (int) (volumePerc * 100.0f);
            _analytics.Track(TrackedEvent.PerUserVolume, "volume%", percent.ToString());  
        }
    }
}
