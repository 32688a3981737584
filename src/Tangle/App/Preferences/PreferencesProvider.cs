/*
 * Builds every app preference over one shared IPreferencesHandler, each with its storage key and
 * default value. Video and screen sharing are LockablePrefs whose validator stores false unless
 * the feature set reports pro privileges, and a change in those privileges revalidates both. Prefs
 * created with saveBetweenSessions false rewrite their default on construction, so they start each
 * session fresh. Dispose detaches from the feature set and disposes the handler.
 */
using System.Collections.Generic;

namespace Tangle.App.Preferences
{
    public class PreferencesProvider : IPreferencesProvider
    {
        #region Data Members
        /// <summary>
        /// Kept so Dispose can unsubscribe from ProPrivilegeChanged; the constructor itself works
        /// with its parameter.
        /// </summary>
        private readonly IFeatureSet _featureSet;
        
        /// <summary>
        /// Held as concrete LockablePref fields because Revalidate is not part of IPref; the public
        /// properties expose them as IPref&lt;bool&gt;.
        /// </summary>
        private readonly LockablePref<bool> _videoEnabled;
        private readonly LockablePref<bool> _screenshareEnabled;
        #endregion

        #region IPreferencesProvider Interface
        public IPreferencesHandler PreferencesHandler { get; }
        
        public IPref<bool> MicEnabled { get; }
        public IPref<bool> VideoEnabled => _videoEnabled;
        public IPref<bool> ScreenSharingEnabled => _screenshareEnabled;
        
        public IPref<bool> AutomaticGainControlEnabled { get; }
        public IPref<bool> AcousticEchoCancellationEnabled { get; }
        public IPref<bool> NoiseSuppressionEnabled { get; }

        public IPref<float> EnvironmentalVolume { get; }

        public IPref<bool> RetainStatusBetweenSessions { get; }
        public IPref<bool> UserStatusPopupState { get; }
        public DictionaryPref<string, string> LastStatusMessage { get; }

        public IPref<float> UIScaling { get; }

        public IPref<bool> AudioFXEnabled { get; }
        public IPref<float> AudioFXLevel { get; }

        public IPref<float> MicrophoneLevel { get; }
        public IPref<bool> AudioWiggleEnabled { get; }

        public IPref<bool> SpecialEffectsEnabled { get; }

        public IPref<bool> AutoMuteWhenGoingHome { get; }

        public IPref<string> AudioRecordingDeviceId { get; }
        public IPref<string> AudioPlaybackDeviceId { get; }

        public IPref<string> VideoDeviceId { get; }

        public IPref<bool> RememberMe { get; }
        public IPref<string> Authentication { get; }

        public IPref<string> LastServerSelected { get; }

        public IPref<bool> LowPerfEnabled { get; }
        public DictionaryPref<string, float> UserVolumesDictionary { get; }

        public IPref<bool> TrackpadNavigationEnabled { get; }
        
        public IPref<bool> IsNewToTangle { get; }
        
        public IPref<bool> GridSnappingEnabled { get; }
        #endregion

        #region Creation and Destruction Methods
        public PreferencesProvider(IPreferencesHandler preferencesHandler, IFeatureSet featureSet)
        {
            _featureSet = featureSet;
            // The provider takes ownership of this handler, since Dispose disposes it.
            PreferencesHandler = preferencesHandler;
            
            // Profile specific prefs. These are useful to all profiles (we don't use the profile erase events).
            _videoEnabled = new LockablePref<bool>("VideoEnabled", false, PreferencesHandler, 
                (bool enabled) => featureSet.HasProPrivileges() && enabled, false);
            // Same rule as video: the validator returns true only when pro privileges exist and
            // true was asked for, so without privileges any SetValue stores false. The trailing
            // false argument makes both start each session at their default of false.
            _screenshareEnabled = new LockablePref<bool>("ScreenSharingEnabled", false, PreferencesHandler,
                (bool enabled) => featureSet.HasProPrivileges() && enabled, false);
            // On a privilege change both prefs are saved again through their validators; for
            // example, losing privileges while video is true stores false and raises
            // PrefChanged(false), but regaining them leaves it false until something sets it
            // again.
            featureSet.ProPrivilegeChanged += OnFeatureSetChanged;
            
            MicEnabled = new Pref<bool>("MicEnabled", false, PreferencesHandler, false); // Microphone always resets

            AutomaticGainControlEnabled = new Pref<bool>("AutomaticGainControl", false, PreferencesHandler);
            // Prefs with no saveBetweenSessions argument keep whatever is stored; the default is
            // written only on the first load that finds the key missing.
            AcousticEchoCancellationEnabled = new Pref<bool>("AcousticEchoCancellation", true, preferencesHandler);
            NoiseSuppressionEnabled = new Pref<bool>("NoiseSuppression", true, preferencesHandler);
            MicrophoneLevel = new Pref<float>("MicrophoneLevel", 1, preferencesHandler);

            EnvironmentalVolume = new Pref<float>("EnvironmentalVolume", .5f, PreferencesHandler);

            RetainStatusBetweenSessions = new Pref<bool>("RetainUserStatus", false, preferencesHandler);
            // Like MicEnabled, this one is reset to false each time the provider is constructed.
            UserStatusPopupState = new Pref<bool>("UserStatusPopupState", false, PreferencesHandler, false);
            LastStatusMessage = new DictionaryPref<string, string>("LastStatusMsg",
                new Dictionary<string, string>(), PreferencesHandler);

            UIScaling = new Pref<float>("UIScaling", 1f, PreferencesHandler);

            AudioFXEnabled = new Pref<bool>("AudioFXEnabled", true, PreferencesHandler);
            AudioFXLevel = new Pref<float>("AudioFXLevel", 1f, PreferencesHandler);

            AudioWiggleEnabled = new Pref<bool>("AudioWiggleEnabled", true, PreferencesHandler);

            SpecialEffectsEnabled = new Pref<bool>("SpecialEffectsEnabled", true, PreferencesHandler);

            AutoMuteWhenGoingHome = new Pref<bool>("AutoMuteWhenGoingHome", false, PreferencesHandler);

            AudioRecordingDeviceId = new Pref<string>("AudioRecordingDeviceId", string.Empty, PreferencesHandler);
            AudioPlaybackDeviceId = new Pref<string>("AudioPlaybackDeviceId", string.Empty, PreferencesHandler);

            VideoDeviceId = new Pref<string>("VideoDeviceId", string.Empty, PreferencesHandler);

            RememberMe = new Pref<bool>("RememberMe", true, PreferencesHandler);
            Authentication = new Pref<string>("Authentication", "", PreferencesHandler);

            LastServerSelected = new Pref<string>("LastServerSelected", "", PreferencesHandler);

            UserVolumesDictionary = new DictionaryPref<string, float>("UserVolumesDictionary", new Dictionary<string, float>(), PreferencesHandler);

            TrackpadNavigationEnabled = new Pref<bool>("TrackpadNavigationEnabled", false, PreferencesHandler);

            LowPerfEnabled = new Pref<bool>("LowPerfEnabled", true, PreferencesHandler);
            
            IsNewToTangle = new Pref<bool>("IsNewToTangle", true, PreferencesHandler);
            
            GridSnappingEnabled = new Pref<bool>("GridSnappingEnabled", true, PreferencesHandler);
        }

        /// <summary>
        /// Both arguments are ignored. Revalidate rereads each stored value and passes it back
        /// through its validator, and Pref.SetValue skips the save and the event when the validated
        /// value equals the stored one.
        /// </summary>
        private void OnFeatureSetChanged(IFeatureSet featureSet, bool hasProFeatures)
        {
            _videoEnabled.Revalidate();
            _screenshareEnabled.Revalidate();
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            // Unsubscribing first stops a later privilege change from revalidating against a
            // disposed handler.
            _featureSet.ProPrivilegeChanged -= OnFeatureSetChanged;
            PreferencesHandler.Dispose();
        }
        #endregion
    }
}
