/*
 * Settings page that binds audio and camera controls to stored preferences. Load copies each
 * preference into its control, then attaches a listener that writes later changes back, and fills
 * the three device dropdowns from the device manager. ResetSettings only changes control values
 * and relies on those listeners to store the defaults, so Load must have run first. The camera
 * preview follows a toggle and restarts when the camera choice changes, and disabling the page
 * turns it off.
 */
using Cysharp.Threading.Tasks;
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.App.Unity.Settings;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class AudioVideoSettings : SettingsPageUI
    {
        [SerializeField]
        private Slider microphoneVolumeSlider;

        [SerializeField]
        private Toggle echoSuppressionToggle;

        [SerializeField]
        private Toggle noiseCancellationToggle;

        [SerializeField]
        private Toggle enableSoundEffectsToggle;

        [SerializeField]
        private Slider soundEffectsVolumeSlider;

        [SerializeField]
        private Toggle audioMuteInHomeRoomToggle;

        [SerializeField]
        private AVPreviewHandler avPreviewHandler;

        [SerializeField]
        private GameObject avPlaceholderPreview;

        [SerializeField]
        private Toggle previewCameraDevice;

        [SerializeField]
        private SettingsDeviceDropdown inputDeviceSettingsDeviceDropdown;

        [SerializeField]
        private SettingsDeviceDropdown outputDeviceSettingsDeviceDropdown;

        [SerializeField]
        private SettingsDeviceDropdown cameraDeviceDropdown;

        private DeviceManager _deviceManager;

        private IPreferencesProvider _preferences;

        [Inject]
        public void Construct(DeviceManager deviceManager, IPreferencesProvider preferences)
        {
            _deviceManager = deviceManager;
            _preferences = preferences;
        }

        /// <summary>
        /// Each control's value is set before its listener is added, so loading does not pass the
        /// same value back through the handler.
        /// </summary>
        public override void Load()
        {
            microphoneVolumeSlider.value = _preferences.MicrophoneLevel.GetValue();
            microphoneVolumeSlider.onValueChanged.AddListener(OnMicrophoneVolumeChanged);

            echoSuppressionToggle.isOn = _preferences.AcousticEchoCancellationEnabled.GetValue();
            echoSuppressionToggle.onValueChanged.AddListener(OnEchoSuppressionToggleChanged);

            noiseCancellationToggle.isOn = _preferences.NoiseSuppressionEnabled.GetValue();
            noiseCancellationToggle.onValueChanged.AddListener(OnNoiseCancellationToggleChanged);

            enableSoundEffectsToggle.isOn = _preferences.AudioFXEnabled.GetValue();
            enableSoundEffectsToggle.onValueChanged.AddListener(OnEnableSoundEffectsToggleChanged);
            // isOn was set before the listener was attached, so the handler is run here by hand.
            // This makes the volume slider interactable only while effects are on, and it stores
            // the same flag again.
            OnEnableSoundEffectsToggleChanged(_preferences.AudioFXEnabled.GetValue());

            soundEffectsVolumeSlider.value = _preferences.AudioFXLevel.GetValue();
            soundEffectsVolumeSlider.onValueChanged.AddListener(OnSoundEffectsVolumeChanged);

            audioMuteInHomeRoomToggle.isOn = _preferences.AutoMuteWhenGoingHome.GetValue();
            audioMuteInHomeRoomToggle.onValueChanged.AddListener(OnAudioMuteInHomeRoomToggle);

            inputDeviceSettingsDeviceDropdown.Load(_deviceManager.AudioRecording, _preferences.AudioRecordingDeviceId);
            outputDeviceSettingsDeviceDropdown.Load(_deviceManager.AudioPlayback, _preferences.AudioPlaybackDeviceId);
            // Each dropdown gets its device source and the preference that holds the chosen device
            // id.
            cameraDeviceDropdown.Load(_deviceManager.Video, _preferences.VideoDeviceId);

            cameraDeviceDropdown.OnSelectionChanged += OnCameraDeviceSelectionChanged;

            // The preview always starts off when the page loads, and this is set before its
            // listener is attached.
            previewCameraDevice.isOn = false;
            previewCameraDevice.onValueChanged.AddListener(OnPreviewDeviceToggleChanged);
        }

        /// <summary>
        /// Turning the toggle off here stops the preview stream through
        /// OnPreviewDeviceToggleChanged, once Load has attached that listener.
        /// </summary>
        private void OnDisable()
        {
            previewCameraDevice.isOn = false;
        }

        /// <summary>
        /// Unity's overloaded bool check skips controls that have already been destroyed along with
        /// the page.
        /// </summary>
        private void OnDestroy()
        {
            if (microphoneVolumeSlider)
                microphoneVolumeSlider.onValueChanged.RemoveListener(OnMicrophoneVolumeChanged);

            if (echoSuppressionToggle)
                echoSuppressionToggle.onValueChanged.RemoveListener(OnEchoSuppressionToggleChanged);

            if (noiseCancellationToggle)
                noiseCancellationToggle.onValueChanged.RemoveListener(OnNoiseCancellationToggleChanged);

            if (enableSoundEffectsToggle)
                enableSoundEffectsToggle.onValueChanged.RemoveListener(OnEnableSoundEffectsToggleChanged);

            if (soundEffectsVolumeSlider)
                soundEffectsVolumeSlider.onValueChanged.RemoveListener(OnSoundEffectsVolumeChanged);

            if (audioMuteInHomeRoomToggle)
                audioMuteInHomeRoomToggle.onValueChanged.RemoveListener(OnAudioMuteInHomeRoomToggle);

            if (previewCameraDevice)
                previewCameraDevice.onValueChanged.RemoveListener(OnPreviewDeviceToggleChanged);

            if (cameraDeviceDropdown) cameraDeviceDropdown.OnSelectionChanged -= OnCameraDeviceSelectionChanged;
        }

        private void OnMicrophoneVolumeChanged(float value)
        {
            _preferences.MicrophoneLevel.SetValue(value);
        }

        private void OnEchoSuppressionToggleChanged(bool isOn)
        {
            _preferences.AcousticEchoCancellationEnabled.SetValue(isOn);
        }

        private void OnNoiseCancellationToggleChanged(bool isOn)
        {
            _preferences.NoiseSuppressionEnabled.SetValue(isOn);
        }

        /// <summary>
        /// Besides storing the flag, greys out the effects volume slider while effects are off.
        /// </summary>
        private void OnEnableSoundEffectsToggleChanged(bool isOn)
        {
            _preferences.AudioFXEnabled.SetValue(isOn);
            soundEffectsVolumeSlider.interactable = isOn;
        }

        private void OnSoundEffectsVolumeChanged(float value)
        {
            _preferences.AudioFXLevel.SetValue(value);
        }

        private void OnAudioMuteInHomeRoomToggle(bool isOn)
        {
            _preferences.AutoMuteWhenGoingHome.SetValue(isOn);
        }

        /// <summary>
        /// With preview on, the stream is stopped and started again one frame after the camera
        /// selection changes. With preview off, nothing happens.
        /// </summary>
        private async void OnCameraDeviceSelectionChanged()
        {
            if (previewCameraDevice.isOn)
            {
                avPreviewHandler.ToggleVideoStream(false);

                // The wait is tied to this component's destruction, so the restart does not run
                // after it is destroyed.
                await UniTask.NextFrame(this.GetCancellationTokenOnDestroy());

                avPreviewHandler.ToggleVideoStream(true);
            }
        }

        private void OnPreviewDeviceToggleChanged(bool isOn)
        {
            avPreviewHandler.ToggleVideoStream(isOn);
        }

        /// <summary>
        /// Setting value or isOn fires onValueChanged when the value differs, so these defaults
        /// reach the preferences through the listeners added in Load. The defaults are volume 1,
        /// echo and noise suppression on, effects on at volume 1, home-room mute off and preview
        /// off.
        /// </summary>
        public override void ResetSettings()
        {
            microphoneVolumeSlider.value = 1f;
            echoSuppressionToggle.isOn = true;
            noiseCancellationToggle.isOn = true;
            enableSoundEffectsToggle.isOn = true;
            soundEffectsVolumeSlider.value = 1f;
            audioMuteInHomeRoomToggle.isOn = false;
            previewCameraDevice.isOn = false;
        }
    }
}
