using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    /// <summary>
    /// While it is the tooltip target, rewrites the tooltip text every frame with the current
    /// volume as a percentage.
    /// </summary>
    public class VolumeSliderTooltipTarget : MonoBehaviour, ITooltipTarget
    {
        [SerializeField] LocalizedString volumeTooltip;
        [SerializeField] Slider slider;

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            while (!tooltipTargetChangedCancellation.IsCancellationRequested)
            {
                // The slider value is scaled and rounded to a whole number, so 0.456 becomes "46"
                // and is passed as the localized string's argument.
                tooltipData.Text = volumeTooltip.GetLocalizedString((slider.value * 100f).ToString("F0"));
                await UniTask.NextFrame(tooltipTargetChangedCancellation);
            }
        }
    }
}
