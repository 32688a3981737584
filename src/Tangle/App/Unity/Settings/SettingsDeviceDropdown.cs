/*
 * Drives a device picker button. A click toggles a selection submenu, turns the arrow, changes the
 * button radii and shows a border, and a click elsewhere closes an open list. Load sets the label
 * from the supplier's current device, sets up the submenu and listens to the device id preference.
 * Each change of that preference refreshes the label and raises OnSelectionChanged.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.Unity.UI.Text;
using Tangle.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity.Settings
{
    [RequireComponent(typeof(Button))]
    public class SettingsDeviceDropdown : MonoBehaviour
    {
        [SerializeField] private Text selectedDeviceText;
        [SerializeField] private DeviceSelectionSubmenu deviceSelectionMenu;
        [SerializeField] private FreeModifier buttonRadiusModifier;
        [SerializeField] private FreeModifier buttonBorderRadiusModifier;
        [SerializeField] private Image buttonBorderLine;
        [SerializeField] private Image dropdownArrow;
        [SerializeField] private ClickOffEvent clickOffEvent;
        
        private Button _button;
        private bool _dropDownListVisible;
        private Vector4 _originalRadius;
        private bool _modifiedLastItem;

        private IDeviceSupplier<HardwareDevice> _deviceSupplier;
        private IPref<string> _deviceIdPreference;
        private ITangleLogger _logger;

        public event Action OnSelectionChanged;

        [Inject]
        public void Construct(ITangleLogger logger)
        {
            _logger = logger;
        }

        void Awake()
        {
            TryGetComponent(out _button);
            
            clickOffEvent.onClickOff.AddListener(OnClickOff);
            _button.onClick.AddListener(ToggleDropDownList);
            
            // Captured once so closing the list can restore the radius after opening has zeroed
            // its z and w components.
            _originalRadius = buttonRadiusModifier.Radius;
        }

        void OnDestroy()
        {
            // Load may never have run, so the preference can still be null here.
            if (_deviceIdPreference != null) _deviceIdPreference.PrefChanged -= OnDeviceItemSelected;
            if (_button) _button.onClick.RemoveListener(ToggleDropDownList);
            if (clickOffEvent) clickOffEvent.onClickOff.RemoveListener(OnClickOff);
        }

        public void Load(IDeviceSupplier<HardwareDevice> deviceSupplier, IPref<string> deviceIdPreference)
        {
            _deviceSupplier = deviceSupplier;
            _deviceIdPreference = deviceIdPreference;

            // Shows an empty label when the supplier has no current device.
            selectedDeviceText.text = _deviceSupplier.GetCurrentDevice()?.DeviceName ?? "";
            deviceSelectionMenu.Setup(_deviceSupplier, _deviceIdPreference);
            deviceIdPreference.PrefChanged += OnDeviceItemSelected;
        }

        private void ToggleDropDownList()
        {
            _dropDownListVisible = !_dropDownListVisible;
            deviceSelectionMenu.gameObject.SetActive(_dropDownListVisible);

            buttonBorderLine.enabled = _dropDownListVisible;
            dropdownArrow.transform.SetPositionAndRotation(dropdownArrow.transform.position,
                Quaternion.Euler(0, 0, _dropDownListVisible ? 180 : 0));

            if (_dropDownListVisible)
            {
                deviceSelectionMenu.MoveSelectedItemToFirstInList();
                 
                // Forces layout now so the reordered container is laid out in the same frame the
                // list opens.
                LayoutRebuilder.MarkLayoutForRebuild(deviceSelectionMenu.DeviceContainer);
                LayoutRebuilder.ForceRebuildLayoutImmediate(deviceSelectionMenu.DeviceContainer);
            }

            // Opening keeps the x and y radii and zeroes z and w; closing restores the value
            // captured in Awake.
            var newRadius = _dropDownListVisible
                ? new Vector4(buttonRadiusModifier.Radius.x, buttonRadiusModifier.Radius.y, 0, 0)
                : _originalRadius;
            
            buttonRadiusModifier.Radius = buttonBorderRadiusModifier.Radius = newRadius;

            // Runs only on the first toggle. The last child of the device container gets z and w
            // set from the button's x and y, which this order of steps leaves unchanged. Items
            // added later are not revisited.
            if (!_modifiedLastItem)
            {
                var lastIndex = deviceSelectionMenu.DeviceContainer.childCount - 1;
                var lastItem = deviceSelectionMenu.DeviceContainer.GetChild(lastIndex);
                var buttonModifier = lastItem.gameObject.GetComponentInChildren<FreeModifier>();
                if (buttonModifier != null)
                {
                    buttonModifier.Radius = new Vector4(buttonModifier.Radius.x, buttonModifier.Radius.y,
                        buttonRadiusModifier.Radius.x, buttonRadiusModifier.Radius.y);
                }

                _modifiedLastItem = true;
            }
        }

        private void OnDeviceItemSelected(string deviceId)
        {
            selectedDeviceText.text = _deviceSupplier.GetCurrentDevice()?.DeviceName ?? "";

            OnSelectionChanged?.SafeInvoke(_logger.Exception);
        }

        private void OnClickOff()
        {
            // Only closes the list; a click elsewhere while it is closed does nothing.
            if (_dropDownListVisible) ToggleDropDownList();
        }
    }
}
