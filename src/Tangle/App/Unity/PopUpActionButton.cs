/*
 * Action button inside an ActionablePopUp. Setup shows the localized label and stores the action.
 * A click plays the pop-up's click sound, dismisses the pop-up and then runs the action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity {
    public class PopUpActionButton : MonoBehaviour, IPointerClickHandler {
        [SerializeField] private global::Tangle.Unity.UI.Text.Text actionText;
        
        private System.Action _popUpAction;
        private ActionablePopUp _popUp;
        
        public async void Setup(UI.NotificationActionData notificationActionData, ActionablePopUp popUp) {
            // The action and the pop-up are stored only after the label has resolved.
            actionText.text = await notificationActionData.actionLabel.GetLocalizedStringAsync();
            this._popUpAction = notificationActionData.Action;
            _popUp = popUp;
        }

        public void OnPointerClick(PointerEventData eventData) {
            AudioManager.Play(_popUp.clickSound);
            _popUp.Dismiss();
            _popUpAction?.Invoke();
        }
    }
}
