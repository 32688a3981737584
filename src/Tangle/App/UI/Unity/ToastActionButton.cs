/*
 * A clickable label inside an actionable toast: Setup stores the action and its owning toast, then
 * fills the label once the localized text loads; a click runs the action first and then dismisses
 * the toast, skipping either one that is unset.
 */
using System;
using Cysharp.Threading.Tasks;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.UI.Unity
{
    public class ToastActionButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Text actionText;

        private Action _toastAction;
        private ActionableToast _toast;

        public async void Setup(NotificationActionData notificationActionData, ActionableToast toast)
        {
            _toastAction = notificationActionData.Action;
            _toast = toast;

            actionText.text = await notificationActionData.actionLabel.GetLocalizedStringAsync();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _toastAction?.Invoke();
            _toast?.Dismiss();
        }
    }
}
