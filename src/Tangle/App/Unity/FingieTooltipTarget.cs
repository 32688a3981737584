/*
 * Supplies tooltip text for the fingie control. It shows the "lower" string while the local
 * panel's fingie state is at 1 and "raise" otherwise. If Setup has not given it a local state, the
 * tooltip is cleared instead.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App;
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    public class FingieTooltipTarget : MonoBehaviour, ITooltipTarget
    {
        [SerializeField]
        private LocalizedString raise;
        [SerializeField]
        private LocalizedString lower;

        private ILocalUserPanelState _localUserPanelState;
        
        public void Setup(ILocalUserPanelState localUserPanelState)
        {
            _localUserPanelState = localUserPanelState;
        }

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            if (_localUserPanelState is null)
            {
                tooltipData.Clear();
                return;
            }

            // The text is re-evaluated every frame so it follows state changes while the tooltip
            // is open. When the token is cancelled, the NextFrame await throws
            // OperationCanceledException, which ends the loop.
            while (!tooltipTargetChangedCancellation.IsCancellationRequested)
            {
                if (Mathf.Approximately(_localUserPanelState.FingieState, 1))
                    tooltipData.Text = lower.GetLocalizedString();
                else
                    tooltipData.Text = raise.GetLocalizedString();
                await UniTask.NextFrame(tooltipTargetChangedCancellation);
            }
        }
    }
}
