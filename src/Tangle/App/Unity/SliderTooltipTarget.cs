/*
 * Shows a slider's current value as tooltip text and refreshes it every frame while the slider
 * stays the hovered tooltip target. The value is formatted as a percentage, an integer or a
 * one-decimal float. It may be preceded by a localized prefix.
 */
using System;
using System.Threading;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(Slider))]
    public class SliderTooltipTarget : MonoBehaviour, ITooltipTarget
    {
        private enum SliderValueFormat
        {
            Percentage,
            Integer,
            Float
        }
        
        [SerializeField] private LocalizedString optionalPrefixString;
        [SerializeField] private SliderValueFormat sliderValueFormat;

        private ITangleLogger _logger;

        private Slider _slider;
        
        [Inject]
        public void Construct(ITangleLogger logger)
        {
            _logger = logger;
        }

        private void Awake()
        {
            // If no Slider is found, _slider stays null and UpdateTooltipData leaves the tooltip
            // data untouched.
            TryGetComponent(out _slider);
        }
        
        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            if (!_slider)
                return;
            
            // Both values are set before the first await, so TooltipInput reads a zero rest time
            // and shows the tooltip at once. The tooltip then follows the mouse directly.
            tooltipData.RestTime = 0.0f;
            tooltipData.Movement = TooltipData.MovementType.DirectMovement;

            while (!tooltipTargetChangedCancellation.IsCancellationRequested)
            {
                // The loop ends once the target-changed token is cancelled, either at the check
                // above or while waiting here for the next frame.
                await UniTask.NextFrame(tooltipTargetChangedCancellation);

                // Example: a value of 0.456 gives "46%" as a percentage, "0" as an integer and
                // "0.5" as a float. The float output uses the current culture's decimal separator.
                var formattedString = sliderValueFormat switch
                {
                    SliderValueFormat.Percentage => $"{Mathf.RoundToInt(_slider.value*100.0f)}%",
                    SliderValueFormat.Integer => Mathf.RoundToInt(_slider.value).ToString(),
                    SliderValueFormat.Float => _slider.value.ToString("0.0")
                };

                try
                {
                    var optionalString = optionalPrefixString.GetLocalizedString();
                    tooltipData.Text = optionalString + ": " + formattedString;
                }
                catch (ArgumentException)
                {
                    tooltipData.Text = formattedString;
                }
            }
        }
    }
}
