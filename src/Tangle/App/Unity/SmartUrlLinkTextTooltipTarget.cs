/*
 * Supplies tooltip text for the smart URL's link text: the bit's Url wrapped in rich-text
 * underline tags.
 */
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Zenject;

namespace Tangle.App.Unity
{
    public class SmartUrlLinkTextTooltipTarget : UnityEngine.MonoBehaviour, ITooltipTarget
    {
        private Bit<SmartUrlBitModel> _smartUrlBitModel;
        
        [Inject]
        void Construct(Bit<SmartUrlBitModel> bitModel)
        {
            _smartUrlBitModel = bitModel;
        }

        /// <summary>
        /// Sets the text synchronously and awaits an already completed task. The cancellation token
        /// is not consulted.
        /// </summary>
        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            tooltipData.Text = $"<u>{_smartUrlBitModel.data.Url}</u>";
            await UniTask.CompletedTask;
        }
    }
}
