/*
 * Keeps each device supplier on the device its preference names. DeviceManager applies each
 * preference once at construction and then again on every PrefChanged. Apply falls back to the
 * supplier's default whenever the id is empty or the supplier refuses it.
 */
using Tangle.App.Preferences;

namespace Tangle.App.DeviceManagement
{
    /// <summary>
    /// The provider's three device suppliers, kept on the devices the preferences name: an empty or
    /// unknown id means the default device.
    /// </summary>
    public class DeviceManager
    {
        public IDeviceSupplier<HardwareDevice> AudioRecording { get; }
        public IDeviceSupplier<HardwareDevice> AudioPlayback { get; }
        public IDeviceSupplier<HardwareDevice> Video { get; }

        public DeviceManager(IAudioRecordingDeviceSupplier<HardwareDevice> audioRecording,
            IAudioPlaybackDeviceSupplier<HardwareDevice> audioPlayback,
            IVideoDeviceSupplier<HardwareDevice> video,
            IPreferencesProvider preferences)
        {
            AudioRecording = audioRecording;
            AudioPlayback = audioPlayback;
            Video = video;
            Follow(audioRecording, preferences.AudioRecordingDeviceId);
            Follow(audioPlayback, preferences.AudioPlaybackDeviceId);
            Follow(video, preferences.VideoDeviceId);
        }

        private static void Follow(IDeviceSupplier<HardwareDevice> supplier, IPref<string> deviceIdPreference)
        {
            // Applies the stored value immediately, so the devices are set before the first change
            // arrives.
            Apply(supplier, deviceIdPreference.GetValue());
            deviceIdPreference.PrefChanged += deviceId => Apply(supplier, deviceId);
        }

        private static void Apply(IDeviceSupplier<HardwareDevice> supplier, string deviceId)
        {
            // For example, an id saved for a headset that is now unplugged makes SetDeviceByID
            // return false, so the first listed device is used instead.
            if (string.IsNullOrEmpty(deviceId) || !supplier.SetDeviceByID(deviceId))
                supplier.SetDeviceToDefault();
        }
    }
}
