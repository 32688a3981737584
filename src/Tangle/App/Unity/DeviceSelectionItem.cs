/*
 * One row in a device picker that binds a toggle to a string preference holding the chosen device
 * id. Setup is called once per row after it is instantiated: it sets the label, subscribes to
 * preference changes, syncs the toggle to the current value, joins a parent ToggleGroup and
 * activates the row. A row with no device stands for the default choice and pairs with an empty
 * id, while turning a toggle on writes that row's id back to the preference.
 */
using JalroLix.Core.Unity;
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class DeviceSelectionItem : MonoBehaviour
    {
        [SerializeField]
        Toggle toggle = default;
        [SerializeField]
        TMP_Text label = default;
        [SerializeField]
        LocalizedString defaultDeviceName = default;
        [SerializeField]
        GameObject toggleGraphic = default;

        IPref<string> _deviceIdPreference = default;
        HardwareDevice _device = default;
        IAudioFXService _audioFX = default;

        [Inject]
        void Construct(IAudioFXService audioFXService)
        {
            _audioFX = audioFXService;
        }

        public void Setup(HardwareDevice device, IPref<string> deviceIdPreference)
        {
            _device = device;
            _deviceIdPreference = deviceIdPreference;
            // A null device marks the default row, which takes its label from the localized
            // defaultDeviceName.
            label.text = _device != null ? _device.DeviceName : defaultDeviceName.GetLocalizedString();

            // if we have a "default" device, we want to remove the unnecessary string "default ()"
            if (label.text.Contains("default ("))
            {
                // Strips the prefix and then drops the last character, the closing parenthesis:
                // "default (Speakers)" becomes "Speakers)" and then "Speakers".
                label.text = label.text.Replace("default (", "");
                var deviceName = label.text;

                label.text = deviceName.Substring(0, deviceName.Length - 1 - 0);
            }

            // Subscribing before applying the current value means later changes made from other
            // rows update this one as well.
            _deviceIdPreference.PrefChanged += OnPreferenceChanged;

            OnPreferenceChanged(_deviceIdPreference.GetValue());

            toggle.onValueChanged.AddListener(OnToggleValueChange);

            // When a ToggleGroup is found above this row, turning this toggle on turns the others
            // off. Without one, the warning is logged and several rows can show as selected.
            if (GetX.TryGetComponentInParent(transform, out ToggleGroup toggleGroup))
                toggle.group = toggleGroup;
            else
                Debug.LogWarning(
                    $"No {nameof(ToggleGroup)} found in parent: {transform.parent.name}. Singular device selection will not be enforced.");
            
            gameObject.SetActive(true);
        }

        void OnDestroy()
        {
            if (_deviceIdPreference != null)
                _deviceIdPreference.PrefChanged -= OnPreferenceChanged;

            if (toggle)
                toggle.onValueChanged.RemoveListener(OnToggleValueChange);
        }

        void OnToggleValueChange(bool isOn)
        {
            // Off events are ignored, so only the row being selected writes the preference.
            if (!isOn)
            {
                return;
            }
            
            _audioFX?.Play(AudioKey.CLICK);

            // The default row writes an empty id, which OnPreferenceChanged maps back to the
            // default row.
            _deviceIdPreference.SetValue(_device != null ? _device.DeviceId : "");

            toggleGraphic.gameObject.SetActive(toggle.isOn);
        }

        void OnPreferenceChanged(string deviceId)
        {
            // Only ever turns this toggle on, for a matching id or for the default row with an
            // empty or null id. It never sets false itself.
            if (_device == null && string.IsNullOrEmpty(deviceId))
                toggle.SetIsOnWithoutNotify(true);
            else if (deviceId == _device?.DeviceId)
                toggle.SetIsOnWithoutNotify(true);
            
            if(toggleGraphic)
                toggleGraphic.gameObject.SetActive(toggle.isOn);
        }
    }
}
