/*
 * Drop-down menu opened from the settings toggle. Its visibility follows the toggle's value, it
 * shows the user's email, and its leave button reads log out on the server-select view and leave
 * server in a session view. Each action first asks the toggle to close and then queues the
 * matching popup, with the popup chosen from the view read before closing.
 */
using Tangle.App.Update;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;

namespace Tangle.App.Unity
{
    public class SettingsContextMenu : MonoBehaviour
    {
        [SerializeField]
        private Text emailText;

        [SerializeField]
        private Text leaveText;

        [Header("Localization")]

        [SerializeField]
        private LocalizedString logOutButton;

        [SerializeField]
        private LocalizedString leaveServerButton;

        private SettingsMenuToggle _settingsMenuToggle;

        private ExitFlowPopupNotifications _exitFlowPopupNotifications;

        private PatcherNotifications _patcherNotifications;

        private IAppViewController _appViewController;

        private IAppViewController _settingsMenu;

        private Client _client;

        [Inject]
        public void Construct(
            Client client, 
            IAppViewController appViewController, 
            ExitFlowPopupNotifications exitFlowPopupNotifications, 
            SettingsMenuToggle settingsMenuToggle, 
            PatcherNotifications patcherNotifications)
        {
            _client = client;

            _settingsMenuToggle = settingsMenuToggle;

            _appViewController = appViewController;

            _exitFlowPopupNotifications = exitFlowPopupNotifications;

            _patcherNotifications = patcherNotifications;

            // Subscribed at injection, so the menu shows and hides with the toggle even while this
            // object is inactive. The listener is removed in OnDestroy.
            _settingsMenuToggle.onValueChanged.AddListener(SetVisibility);
        }

        private void Start()
        {
            emailText.text = _client.Context.User.emailAddress;
        }

        void OnEnable()
        {
            ChangeLeaveTextBasedOnView();
        }

        private void OnDestroy()
        {
            _settingsMenuToggle.onValueChanged.RemoveListener(SetVisibility);
        }

        private void ChangeLeaveTextBasedOnView()
        {
            var view = _appViewController.CurrentView;
            // Any view other than these two leaves the text unchanged.
            switch (view)
            {
                case IServerSelectView _:
                    leaveText.text = logOutButton.GetLocalizedString();
                    break;
                case ISessionView _:
                    leaveText.text = leaveServerButton.GetLocalizedString();
                    break;
                default:
                    break;
            }
        }

        public void LogOutOrLeaveServer()
        {
            var view = _appViewController.CurrentView;
            // SetToggle ignores the request outside the server-select and session views, or when
            // the toggle cannot take focus.
            _settingsMenuToggle.SetToggle(false);

            switch (view)
            {
                case IServerSelectView _:
                    _exitFlowPopupNotifications.QueueLogOutPopup();
                    break;
                case ISessionView _:
                    _exitFlowPopupNotifications.QueueLeaveServerPopup();
                    break;
                // Other views queue no popup, though the toggle has still been asked to close.
                default:
                    break;
            }
        }

        public void ShowPatchNotesPopup()
        {
            _settingsMenuToggle.SetToggle(false);
            _patcherNotifications.QueuePatcherModalPopup();
        }

        public void MinimizeApp()
        {

        }

        public void ExitApp()
        {
            _settingsMenuToggle.SetToggle(false);

            _exitFlowPopupNotifications.QueueExitAppPopup();
        }

        /// <summary>
        /// Activates or deactivates this whole object. The toggle calls it through its
        /// value-changed listener, and menu items call it directly to hide the menu.
        /// </summary>
        public void SetVisibility(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
