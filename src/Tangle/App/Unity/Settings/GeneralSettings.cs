/*
 * Connects the general settings page's slider and toggles to stored preferences. Load copies each
 * preference into its control before subscribing that control's change handler, so filling in the
 * page does not write back. After that, every user change goes straight to the matching preference
 * through the injected provider. OnDestroy removes the handlers. ResetSettings assigns default
 * values to the controls; once Load has attached the handlers, each changed value fires
 * onValueChanged and so saves the default.
 */
using Tangle.App.Preferences;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity.Settings
{
    public class GeneralSettings : SettingsPageUI
    {
        [SerializeField] private Slider uiScalingSlider;
        [SerializeField] private Toggle audioWiggleToggle;
        [SerializeField] private Toggle specialEffectsToggle;
        [SerializeField] private Toggle powerSaveToggle;
        [SerializeField] private Toggle gridSnappingToggle;

        private IPreferencesProvider _preferences;
        private ITangleLogger _logger;

        [Inject]
        public void Construct(IPreferencesProvider preferences, ITangleLogger logger)
        {
            _preferences = preferences;
            _logger = logger;
        }

        /// <summary>
        /// Load needs Construct to have run first, because it reads _preferences.
        /// </summary>
        public override void Load()
        {
            uiScalingSlider.value = _preferences.UIScaling.GetValue();
            uiScalingSlider.onValueChanged.AddListener(OnUIScalingSliderChanged);

            audioWiggleToggle.isOn = _preferences.AudioWiggleEnabled.GetValue();
            audioWiggleToggle.onValueChanged.AddListener(OnAudioWiggleToggleChanged);

            specialEffectsToggle.isOn = _preferences.SpecialEffectsEnabled.GetValue();
            specialEffectsToggle.onValueChanged.AddListener(OnSpecialEffectsToggleChanged);

            powerSaveToggle.isOn = _preferences.LowPerfEnabled.GetValue();
            powerSaveToggle.onValueChanged.AddListener(OnPowerSaveToggleChanged);

            gridSnappingToggle.isOn = _preferences.GridSnappingEnabled.GetValue();
            gridSnappingToggle.onValueChanged.AddListener(OnGridSnappingToggleChanged);
        }

        private void OnDestroy()
        {
            // The bool test uses Unity's object check, so a control that is already destroyed is
            // skipped and not dereferenced.
            if (uiScalingSlider) uiScalingSlider.onValueChanged.RemoveListener(OnUIScalingSliderChanged);
            if (audioWiggleToggle) audioWiggleToggle.onValueChanged.RemoveListener(OnAudioWiggleToggleChanged);
            if (specialEffectsToggle) specialEffectsToggle.onValueChanged.RemoveListener(OnSpecialEffectsToggleChanged);
            if (powerSaveToggle) powerSaveToggle.onValueChanged.RemoveListener(OnPowerSaveToggleChanged);
            if (gridSnappingToggle) gridSnappingToggle.onValueChanged.RemoveListener(OnGridSnappingToggleChanged);
        }

        private void OnUIScalingSliderChanged(float scalingValue)
        {
            _preferences.UIScaling.SetValue(scalingValue);
        }

        private void OnAudioWiggleToggleChanged(bool isOn)
        {
            _preferences.AudioWiggleEnabled.SetValue(isOn);
        }

        private void OnGridSnappingToggleChanged(bool isOn)
        {
            _preferences.GridSnappingEnabled.SetValue(isOn);
        }

        private void OnSpecialEffectsToggleChanged(bool isOn)
        {
            _preferences.SpecialEffectsEnabled.SetValue(isOn);
        }

        /// <summary>
        /// The value is read back after it is stored, and PerformanceSettings.Limit is applied with
        /// it at once, so the change takes effect without waiting for a later load.
        /// </summary>
        private void OnPowerSaveToggleChanged(bool isOn)
        {
            _preferences.LowPerfEnabled.SetValue(isOn);
            PerformanceSettings.Limit(false, _preferences.LowPerfEnabled.GetValue());
        }

        /// <summary>
        /// These setters go through the controls rather than the preferences. A value that changes
        /// raises onValueChanged, and the handlers from Load then save it. If Load has not run,
        /// only the controls change.
        /// </summary>
        public override void ResetSettings()
        {
            uiScalingSlider.value = 0.75f;
            audioWiggleToggle.isOn = true;
            specialEffectsToggle.isOn = true;
            gridSnappingToggle.isOn = true;
            powerSaveToggle.isOn = true;
        }
    }
}
