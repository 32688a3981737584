/*
 * Builds and refreshes a list of DeviceSelectionItem rows, cloned from a seed row, for one kind of
 * hardware device and one id preference. Setup stores the supplier and preference and subscribes
 * to Unity's audio configuration change event, which Teardown removes, so the owner must pair the
 * two calls. The list is rebuilt whenever the submenu is enabled after Setup, and when the audio
 * device configuration changes while the object is active. A default row comes first, then one row
 * per available device. The rows join the required ToggleGroup so that only one stays on.
 */
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(ToggleGroup))]
    public class DeviceSelectionSubmenu : MonoBehaviour
    {
        [SerializeField]
        DeviceSelectionItem deviceSelectionSeed = default;
        [SerializeField]
        RectTransform deviceContainer = default;
        
        IDeviceSupplier<HardwareDevice> _deviceSupplier = default;
        IPref<string> _deviceIdPreference = default;
        IAudioFXService _audioFX = default;
        
        ToggleGroup _toggleGroup;
        public RectTransform DeviceContainer => deviceContainer;

        [Inject]
        public void Construct(IAudioFXService audioFX)
        {
            _audioFX = audioFX;
        }

        void Awake() {
            // RequireComponent guarantees the ToggleGroup exists, and
            // MoveSelectedItemToFirstInList reads it.
            _toggleGroup = GetComponent<ToggleGroup>();
        }
        
        public void Setup(IDeviceSupplier<HardwareDevice> deviceSupplier, IPref<string> deviceIdPreference)
        {
            _deviceSupplier = deviceSupplier;
            _deviceIdPreference = deviceIdPreference;

            AudioSettings.OnAudioConfigurationChanged += AudioConfigurationChanged;
        }

        public void Teardown()
        {
            AudioSettings.OnAudioConfigurationChanged -= AudioConfigurationChanged;
        }

        public void OnEnable()
        {
            _audioFX?.Play(AudioKey.CLICK);
            
            // OnEnable can run before Setup has supplied anything, so the list is built only once
            // both references exist.
            if (_deviceSupplier == null || _deviceIdPreference == null) return;

            UpdateDeviceList();
        }        
        
        public void OnDisable()
        {
            _audioFX?.Play(AudioKey.DISMISS);
        }

        void UpdateDeviceList()
        {
            // clear all the old devices first
            foreach (Transform child in deviceContainer)
            {
                // The seed sits in the same container and is kept as the template for every
                // rebuild; all other rows are destroyed.
                if (child != deviceSelectionSeed.transform)
                    Destroy(child.gameObject);
            }

            // the first item is always default
            var defaultItem = Instantiate(deviceSelectionSeed, deviceContainer);
            // A null device turns this row into the default choice that pairs with an empty id.
            defaultItem.Setup(null, _deviceIdPreference);

            // add the other devices
            var devices = _deviceSupplier.GetAvailableDevices();
            foreach (var device in devices)
            {
                var deviceItem = Instantiate(deviceSelectionSeed, deviceContainer);
                deviceItem.Setup(device, _deviceIdPreference);
            }
        }

        // If a user hits an option under this submenu let the child bubble up ontop so all you have to do is press it once
        public void MoveSelectedItemToFirstInList()
        {
            // Reads whichever row is currently on and moves it to sibling index 0, so it shows at
            // the top of the container's layout.
            var toggle = _toggleGroup.GetFirstActiveToggle();
            if (toggle.transform.GetSiblingIndex() != 0)
                toggle.transform.SetAsFirstSibling();
        }

        void AudioConfigurationChanged(bool deviceChange)
        {
            // Unity passes false for configuration changes that do not involve a device swap, and
            // those leave the list as it is.
            if(!deviceChange)
                return;

            // activeSelf checks only this object's own flag, not its parents', before rebuilding.
            if (gameObject.activeSelf)
            {
                UpdateDeviceList();
            }
        }
    }
}
