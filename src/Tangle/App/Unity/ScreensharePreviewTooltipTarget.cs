/*
 * Supplies tooltip text for a preview label. The full label text is copied into the tooltip only
 * when the visible text is truncated; otherwise the tooltip data is left unchanged.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class ScreensharePreviewTooltipTarget : MonoBehaviour, ITooltipTarget
    {
        [SerializeField] private TextMeshProUGUI textLabel;
        
        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            if (textLabel.isTextTruncated)
                tooltipData.Text = textLabel.text;
            
            await UniTask.CompletedTask;
        }
    }
}
