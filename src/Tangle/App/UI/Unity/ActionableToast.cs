/*
 * Sets up a toast with two action buttons and, when its data has a positive timeout, a countdown.
 * Configure sizes the toast for one or more message lines and wires the buttons. It then either
 * starts the timer, or hides the timer and shows the context sprite, and finally rebuilds layout.
 * The timer runs once per frame until the fill is empty, the token is cancelled, the object is
 * destroyed or the toast is deactivated. It dismisses the toast only if the toast is still active
 * when the loop ends.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Tangle.App.Unity;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.UI.Unity
{
    public class ActionableToast : Toast
    {
        [Header("Actionable Toast Settings")]
        [SerializeField] private Text timerText;
        [SerializeField] private Image timerFill;
        [SerializeField] private GameObject timerBlip;
        [SerializeField] private ToastActionButton primaryActionButton;
        [SerializeField] private ToastActionButton secondaryActionButton;
        [SerializeField] private GameObject timerRoot;
        [SerializeField] private AnimateHeight animateHeight;

        [SerializeField] private float multilineHeight = 117f;
        [SerializeField] private float multilineMessageHeight = 51.81f;

        private float _startingTimerFillAmount;
        
        private RectTransform _rectTransform;
        
        #region UnityEvents

        private void Awake()
        {
            // Caches the fill amount set in the scene so each timer run restarts from it.
            _startingTimerFillAmount = timerFill.fillAmount;
        }

        #endregion

        #region ConfigurationMethods

        protected override void Configure(IToastData data, CancellationToken cancellationToken)
        {
            _rectTransform = GetComponent<RectTransform>();

            // A message that lays out on more than one line gets a LayoutElement fixing its
            // preferred height, and the toast animates to multilineHeight instead of
            // defaultHeight.
            bool isMultiline = message.GetTextInfo(message.text).lineCount > 1;
            var height = isMultiline ? multilineHeight : defaultHeight;
            animateHeight.EndHeight = height;
            if (isMultiline)
            {
                var messageLayoutElement = message.gameObject.AddComponent<LayoutElement>();
                messageLayoutElement.preferredHeight = multilineMessageHeight;
            }

            // Throws InvalidCastException if the data is not ActionableToastData.
            var formattedData = (ActionableToastData)data;

            ConfigureToastActions(formattedData.PrimaryActionData, formattedData.SecondaryActionData);

            if (formattedData.Timeout.TotalSeconds > 0)
            {
                icon.transform.parent.gameObject.SetActive(false);
                StartActionableTimer(formattedData.Timeout, cancellationToken).Forget();
            }
            else
            {
                timerRoot.SetActive(false);
                ConfigureToastSprite(data.Context);
            }

            // Rebuilds now so the new height and LayoutElement take effect this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }

        private async UniTask StartActionableTimer(System.TimeSpan duration, CancellationToken cancellationToken)
        {
            timerFill.fillAmount = _startingTimerFillAmount;

            float beginningAmountGap = _startingTimerFillAmount - timerFill.fillAmount;
            
            while (timerFill.fillAmount > 0f &&
                   !cancellationToken.IsCancellationRequested &&
                   this != null &&
                   !Deactivated)
            {
                var configuredSeconds = (int)duration.TotalSeconds;
                
                // Each frame the fill drops by S*S*dt/N, where S is the starting fill and N the
                // whole seconds of the timeout; with S = 1 and N = 5 it loses 0.2 per second and
                // empties in 5 seconds.
                timerFill.fillAmount -= _startingTimerFillAmount / configuredSeconds * (_startingTimerFillAmount * Time.deltaTime);
                // Remaining seconds come from the fill left: with S = 1, N = 5 and fill 0.6 the
                // text reads 5 - 0.4*5 = 3.
                timerText.text = Mathf.RoundToInt((configuredSeconds - (_startingTimerFillAmount - timerFill.fillAmount) *
                                                   configuredSeconds / _startingTimerFillAmount)).ToString();
                float zBlip = (1f - timerFill.fillAmount) * -360f - (beginningAmountGap * 360f);
                // The blip turns with the used-up fraction, e.g. 90 degrees around z at a fill of
                // 0.75 with no starting gap.
                timerBlip.transform.rotation = Quaternion.Euler(0f, 0f, -zBlip);
                
                // A cancelled token makes this await throw, which ends the method before the
                // Dismiss below.
                await UniTask.WaitForEndOfFrame(this, cancellationToken);
            }
            
            // NOTE: Due to using DOTween in `Dismiss` we need to manually make sure the object still exists.
            if (this == null) return;
            
            if (!Deactivated) Dismiss();
        }

        private void ConfigureToastActions(NotificationActionData primaryActionData,
            NotificationActionData secondaryActionData)
        {
            primaryActionButton.Setup(primaryActionData, this);
            secondaryActionButton.Setup(secondaryActionData, this);
        }

        #endregion
    }
}
