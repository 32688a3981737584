/*
 * Supplies a fixed localized string as the tooltip text, and an empty text when no string is set.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    public class TooltipTarget : MonoBehaviour, ITooltipTarget
    {
        [SerializeField] private LocalizedString localizedString;
        
        public LocalizedString LocalizedString => localizedString;

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            // An empty LocalizedString is not looked up; it just yields an empty string.
            if (localizedString.IsEmpty)
                tooltipData.Text = string.Empty;
            else
                tooltipData.Text = localizedString.GetLocalizedString();
            
            await UniTask.CompletedTask;
        }
    }
}
