/*
 * Declares the preference contracts. IPref is one typed, keyed value with a default and a change
 * event. IPreferencesHandler is the key-based store that saves and loads values as JSON tokens,
 * objects or dictionaries. IPreferencesProvider exposes every app preference as an IPref or
 * DictionaryPref alongside the handler it uses. Consumers read with GetValue and follow
 * PrefChanged, as DeviceManager does with the device ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Tangle.App.Preferences
{
    /// <summary>One stored preference; PrefChanged passes the new value after it is saved.</summary>
    public interface IPref<T>
    {
        event Action<T> PrefChanged;
        string PrefKey { get; }
        T DefaultValue { get; }

        T GetValue();
        /// <summary>
        /// Per the contract above, PrefChanged fires only after the value has been saved, so
        /// handlers that read back see the new value.
        /// </summary>
        void SetValue(T value);
    }

    /// <summary>
    /// Where preferences are kept, by key. Loading a key that was never saved stores and returns
    /// its default.
    /// </summary>
    public interface IPreferencesHandler : IDisposable
    {
        void SavePrefToken<T>(IPref<T> pref, T value);
        void SavePrefObject<T>(IPref<T> pref, JObject value);
        /// <summary>
        /// Map-valued preferences are saved as a whole dictionary, not one entry at a time.
        /// </summary>
        void SaveDictionary<TK, TV>(DictionaryPref<TK, TV> dictionaryPref, Dictionary<TK, TV> dictionaryValue);

        T LoadPrefToken<T>(IPref<T> pref);
        /// <summary>An object holding the preference's value under its key.</summary>
        JObject LoadPrefObject<T>(IPref<T> pref);
        Dictionary<TK, TV> LoadDictionary<TK, TV>(DictionaryPref<TK, TV> dictionaryPref);

        void DeletePreferenceFile();
    }

    public interface IPreferencesProvider : IDisposable
    {
        IPreferencesHandler PreferencesHandler { get; }

        IPref<bool> MicEnabled { get; }
        IPref<bool> VideoEnabled { get; }
        IPref<bool> ScreenSharingEnabled { get; }

        IPref<bool> AutomaticGainControlEnabled { get; }
        IPref<bool> AcousticEchoCancellationEnabled { get; }
        IPref<bool> NoiseSuppressionEnabled { get; }

        IPref<float> EnvironmentalVolume { get; }

        IPref<bool> RetainStatusBetweenSessions { get; }
        IPref<bool> UserStatusPopupState { get; }
        /// <summary>
        /// Holds the status message per key as a string-to-string map rather than as a single
        /// value.
        /// </summary>
        DictionaryPref<string, string> LastStatusMessage { get; }

        IPref<float> UIScaling { get; }

        IPref<bool> AudioFXEnabled { get; }
        IPref<float> AudioFXLevel { get; }

        IPref<float> MicrophoneLevel { get; }
        IPref<bool> AudioWiggleEnabled { get; }

        IPref<bool> SpecialEffectsEnabled { get; }

        IPref<bool> AutoMuteWhenGoingHome { get; }

        /// <summary>
        /// An empty or unknown id makes DeviceManager pick the default device.
        /// </summary>
        IPref<string> AudioRecordingDeviceId { get; }
        IPref<string> AudioPlaybackDeviceId { get; }

        IPref<string> VideoDeviceId { get; }

        IPref<bool> RememberMe { get; }
        IPref<string> Authentication { get; }

        IPref<string> LastServerSelected { get; }

        IPref<bool> LowPerfEnabled { get; }
        /// <summary>
        /// Stores a float volume per string key, saved as one dictionary.
        /// </summary>
        DictionaryPref<string, float> UserVolumesDictionary { get; }

        IPref<bool> TrackpadNavigationEnabled { get; }

        IPref<bool> IsNewToTangle { get; }

        IPref<bool> GridSnappingEnabled { get; }
    }
}
