/*
 * A toast that dismisses itself after passiveTimerInSeconds, or when clicked while active.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.UI.Unity
{
    public class DefaultToast : Toast, IPointerClickHandler
    {
        [Header("Default Toast Settings")]
        [SerializeField] private float passiveTimerInSeconds = 10f;
        
        protected override void Configure(IToastData data, CancellationToken cancellationToken)
        {
            ConfigureToastSprite(data.Context);
    
            StartPassiveTimer(cancellationToken).Forget();
        }

        private async UniTask StartPassiveTimer(CancellationToken cancellationToken)
        {
            // Seconds become milliseconds (10 s gives 10000 ms), counted on Update in scaled time;
            // cancellation throws here and skips Dismiss.
            await UniTask.Delay(Mathf.RoundToInt(passiveTimerInSeconds * 1000), false, PlayerLoopTiming.Update, cancellationToken);
            
            // NOTE: Due to using DOTween in `Dismiss` we need to manually make sure the object still exists.
            if (this == null) return;
            
            Dismiss();
        }
        
        /// <summary>
        /// Deactivated toasts, those pushed past the visible limit, ignore clicks.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Deactivated) Dismiss();
        }
    }
}
