/*
 * Shows a user's free-text status on a user panel and, for the local user, lets it be edited
 * through a text input popup. Setup picks local or remote from the panel state's type: local
 * panels wire the status button and label, follow the popup preference, and restore the last
 * status stored for the selected server; remote panels disable the tooltip and adjust label
 * spacing. Popup visibility runs through the UserStatusPopupState preference, so toggling sets the
 * preference and its change event opens the popup or detaches its handlers. Submit, clear and
 * popup dismissal all write that preference back, and Teardown removes the preference and status
 * subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using Tangle.Unity.UI.Text;
using Tangle.App.Preferences;
using TMPro;
using Tangle.App.UI;
using Tangle.App.Unity.Localization;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    [RequireComponent(typeof(RectTransform))]
    public class UserPanelStatus : MonoBehaviour
    {
        [SerializeField] private Button userStatusButton;
        [SerializeField] private InputActionTooltipTarget userStatusButtonTooltip;

        [SerializeField] private Button userStatusContainer;
        [SerializeField] private Tangle.Unity.UI.Text.Text userStatusText;
        [SerializeField] private GameObject activeStatusIndicator;

        [Header("Remote User Label Settings")]
        [SerializeField] private HorizontalLayoutGroup containerLayoutGroup;
        [SerializeField] private float remoteLabelRightSpacing;
        [SerializeField] private int remoteContainerRightPadding;

        [Header("Localization")]
        [SerializeField] private LocalizedString statusPopUpTitle;
        [SerializeField] private LocalizedString statusPopUpMessage;
        [SerializeField] private LocalizedString statusPopUpSubmitButtonLabel;
        [SerializeField] private LocalizedString statusPopupClearButtonLabel;

        /// <summary>
        /// Passed to the popup as the maximum length of the status text.
        /// </summary>
        private const int StatusCharacterLimit = 50;
        private TextInputPopup _userStatusPopUp;
        private bool _isLocal = false;
        /// <summary>
        /// Mirrors the popup preference so the toggle knows which way to flip; it is updated only
        /// after the popup has been queued.
        /// </summary>
        private bool _isPopUpVisible = false;
        private string _userStatusInput = "";
        private IUserPanelState _userPanelState;
        private ILocalUserPanelState _localUserPanel;
        private IPreferencesProvider _prefs;
        private INotificationService _notifications;
        /// <summary>
        /// Must run before Teardown or any click, since every other method reads fields set here;
        /// _localUserPanel stays null for remote panels, and the handlers that use it are only
        /// wired for local ones.
        /// </summary>
        public void Setup(IUserPanelState userPanelState, IPreferencesProvider preferencesProvider, INotificationService notifications)
        {
            _isLocal = userPanelState is ILocalUserPanelState;
            _prefs = preferencesProvider;
            _userPanelState = userPanelState;
            _notifications = notifications;

            if (_isLocal)
            {
                _localUserPanel = (ILocalUserPanelState)userPanelState;
                userStatusButton.onClick.AddListener(ToggleUserStatusVisibility);
                userStatusContainer.onClick.AddListener(ClearUserStatus);
                // The preference event, not the button, drives the popup, so any code that sets
                // UserStatusPopupState opens or closes it.
                _prefs.UserStatusPopupState.PrefChanged += SetUserStatusWindowVisibility;
            }
            else
            {
                userStatusButtonTooltip.enabled = false;
                AdjustRemoteLabel();
            }
            _userPanelState.UserStatusChanged += OnUserStatusChanged;
            // For the local user the button is always shown; for remote users ToggleUserStatusUI
            // shows it only while a status exists.
            userStatusButton.gameObject.SetActive(_isLocal);
            userStatusButton.interactable = _isLocal;
            userStatusContainer.interactable = _isLocal;
            // Applies the current status once so the UI matches before any change event arrives.
            OnUserStatusChanged(userPanelState, userPanelState.UserStatus);
            if (_isLocal)
            {
                // Restores only when the retain preference is on and a non-empty message is stored
                // under the last selected server id; for example, "Lunch" stored under that id
                // goes through SetUserStatus, which saves it again and sets the popup preference
                // false.
                bool shouldRetainStatus = _prefs.RetainStatusBetweenSessions.GetValue();
                if (shouldRetainStatus)
                {
                    string serverId = _prefs.LastServerSelected.GetValue();
                    //check for existing last status
                    if (_prefs.LastStatusMessage.TryGetValue(serverId, out string lastStatus))
                    {
                        if (!string.IsNullOrEmpty(lastStatus))
                        {
                            SetUserStatus(lastStatus);
                        }
                    }
                }
            }
        }

        public void Teardown()
        {
            if (_isLocal)
            {
                if (userStatusContainer) userStatusContainer.onClick.RemoveListener(ClearUserStatus);
                if (_prefs?.UserStatusPopupState != null)
                {
                    _prefs.UserStatusPopupState.PrefChanged -= SetUserStatusWindowVisibility;
                    _prefs = null;
                }
            }
            if (_userPanelState != null)
            {
                _userPanelState.UserStatusChanged -= OnUserStatusChanged;
            }
            _userPanelState = null;
            _localUserPanel = null;
        }

        private void ToggleUserStatusVisibility()
        {
            // If the flag is false, this sets the preference true, and its change event opens the
            // popup through SetUserStatusWindowVisibility.
            _prefs.UserStatusPopupState.SetValue(!_isPopUpVisible);
        }

        /// <summary>
        /// The handlers are attached to the instance returned by the await, so the popup must be
        /// queued before they can be wired. On hide, only the input handlers are detached here;
        /// OnPopUpVisibilityChanged removes its own subscription.
        /// </summary>
        private async void SetUserStatusWindowVisibility(bool isVisible)
        {
            _userStatusInput = _localUserPanel.UserStatus;
            if (isVisible)
            {
                // The popup opens with the current status as its initial text, a length limit, and
                // a submit action and a clear action.
                _userStatusPopUp = await _notifications.QueuePopup<TextInputPopup, TextInputPopUpData>(new TextInputPopUpData(statusPopUpTitle.GetLocalizedResult(), statusPopUpMessage.GetLocalizedResult(), _userStatusInput, StatusCharacterLimit,
                    new NotificationActionData(UserStatusPopUpOnSubmitPressed, statusPopUpSubmitButtonLabel.GetLocalizedResult()),
                    new NotificationActionData(ClearUserStatus, statusPopupClearButtonLabel.GetLocalizedResult())));

                _userStatusPopUp.InputFieldCancelPressed += UserStatusPopUpOnCancelPressed;
                _userStatusPopUp.InputFieldSubmitPressed += UserStatusPopUpOnSubmitPressed;
                _userStatusPopUp.PopupVisibilityChanged += OnPopUpVisibilityChanged;
            }
            else
            {
                _userStatusPopUp.InputFieldCancelPressed -= UserStatusPopUpOnCancelPressed;
                _userStatusPopUp.InputFieldSubmitPressed -= UserStatusPopUpOnSubmitPressed;
            }
            _isPopUpVisible = isVisible;
        }

        private void UserStatusPopUpOnSubmitPressed()
        {
            // This overload is the callback of the submit action; it reads the popup's text and
            // forwards it.
            UserStatusPopUpOnSubmitPressed(_userStatusPopUp.TextInput);
        }

        private void UserStatusPopUpOnSubmitPressed(string contentsOnSubmit)
        {
            if (_userStatusPopUp == null) return;
            SetUserStatus(contentsOnSubmit);
            _userStatusPopUp.Dismiss();
        }

        private void UserStatusPopUpOnCancelPressed()
        {
            // Cancel only dismisses; the dismissal reports visibility false through
            // OnPopUpVisibilityChanged, which resets the preference.
            if (_userStatusPopUp == null || _isPopUpVisible == false) return;
            _userStatusPopUp.Dismiss();
        }

        /// <summary>
        /// The status is stored per server id, so each server keeps its own last message; setting
        /// the preference false ends the popup flow.
        /// </summary>
        private void SetUserStatus(string statusText)
        {
            _localUserPanel.SetUserStatus(statusText);
            string serverId = _prefs.LastServerSelected.GetValue();
            _prefs.LastStatusMessage.AddOrChange(serverId, statusText);
            _prefs.UserStatusPopupState.SetValue(false);
        }

        /// <summary>
        /// Keeps the preference in step when the popup closes by other means; it unsubscribes on
        /// hide because a fresh subscription is made each time the popup opens.
        /// </summary>
        private void OnPopUpVisibilityChanged(IPopUp popUp, bool isVisible)
        {
            _prefs.UserStatusPopupState.SetValue(isVisible);
            if (!isVisible) popUp.PopupVisibilityChanged -= OnPopUpVisibilityChanged;
        }

        private void OnUserStatusChanged(IUserPanelState userPanelState, string userStatus)
        {
            // A null or empty status hides the container and the indicator.
            ToggleUserStatusUI(!string.IsNullOrEmpty(userStatus));
            userStatusText.text = userStatus;
        }

        private void ToggleUserStatusUI(bool show)
        {
            userStatusContainer.gameObject.SetActive(show);
            activeStatusIndicator.SetActive(show);
            if (!_isLocal) userStatusButton.gameObject.SetActive(show);
        }

        /// <summary>
        /// Clearing empties the status, hides the UI at once, and removes the server's stored entry
        /// so it is not restored next session.
        /// </summary>
        private void ClearUserStatus()
        {
            _localUserPanel.SetUserStatus("");
            ToggleUserStatusUI(false);
            string serverId = _prefs.LastServerSelected.GetValue();
            _prefs.LastStatusMessage.Remove(serverId);
            _prefs.UserStatusPopupState.SetValue(false);
        }

        /// <summary>
        /// Applies only to remote panels; a negative offsetMax.x pulls the right edge inward, so a
        /// spacing of 8 puts it 8 units inside the anchor. RequireComponent keeps a RectTransform
        /// present.
        /// </summary>
        private void AdjustRemoteLabel()
        {
            containerLayoutGroup.padding.right = remoteContainerRightPadding;
            if (TryGetComponent<RectTransform>(out RectTransform rect))
            {
                rect.offsetMax = new Vector2(-remoteLabelRightSpacing, rect.offsetMax.y);
            }
        }
    }
}
