/*
 * Builds three confirmation popups (log out, leave server, exit app) from inspector-assigned
 * localized strings and queues them through the injected notification service. Each popup pairs a
 * confirm action that runs one of the private handlers with a cancel action that has no callback.
 * Confirming log out posts a logout time to a remote user log and then loads the login view.
 * Confirming leave server loads server select for the current user. Confirming exit either posts a
 * support user's logged-out status and then quits, or quits at once. Zenject must call Construct
 * before any Queue method runs, since they all read the injected fields.
 */
using System;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using TMPro;
using Tangle;
using Tangle.App;
using Tangle.App.UI;
using Tangle.App.Unity.Localization;
using Tangle.PersistentData;
using UnityEngine;
using UnityEngine.Localization;
using Tangle.App.Localization;
using JalroLix.AbsurdServer;
using StompyRobot.SRDebugging.Internal;
using UnityEngine.UI;
using UnityEngine.Device;
using System.Text;
using Application = UnityEngine.Application;
using System.Linq;
using Tangle.App.Unity.Settings;
using Newtonsoft.Json;
using Zenject;

namespace Tangle.App.Unity
{
    public class ExitFlowPopupNotifications : MonoBehaviour
    {
        [Header("Localization")]
        [SerializeField] private LocalizedString logOutPopupTitle;
        [SerializeField] private LocalizedString logOutPopupMessage;
        [SerializeField] private LocalizedString logOutPopupConfirmationAction;
        [SerializeField] private LocalizedString logOutPopupCancelAction;
        [Space]
        [SerializeField] private LocalizedString leaveServerPopupTitle;
        [SerializeField] private LocalizedString leaveServerPopupMessage;
        [SerializeField] private LocalizedString leaveServerPopupConfirmationAction;
        [SerializeField] private LocalizedString leaveServerPopupCancelAction;
        [Space]
        [SerializeField] private LocalizedString exitAppPopupTitle;
        [SerializeField] private LocalizedString exitAppPopupMessage;
        [SerializeField] private LocalizedString exitAppPopupConfirmationAction;
        [SerializeField] private LocalizedString exitAppPopupCancelAction;

        private IClient _client;
        private IAppViewController _appViewController;
        private INotificationService _notifications;
        private ITangleLogger _logger;

        /// <summary>
        /// Zenject method-injection hook; it runs after the component is created and fills the
        /// fields used by every popup and handler.
        /// </summary>
        [Inject]
        private void Construct(IClient client, IAppViewController appViewController, INotificationService notifications, ILocalizationProvider localization, ITangleLogger logger)
        {
            _client = client;
            _appViewController = appViewController;
            _notifications = notifications;
            _logger = logger;
        }
        /// <summary>
        /// The message is formatted with the current user's email address, so _client.Context.User
        /// must be set when this is called.
        /// </summary>
        public void QueueLogOutPopup()
        {
            _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData(
                logOutPopupTitle.GetLocalizedResult(),
                logOutPopupMessage.GetLocalizedResult(_client.Context.User.emailAddress),
                new NotificationActionData(LoadLoginAsync, logOutPopupConfirmationAction.GetLocalizedResult()),
                new NotificationActionData(null, logOutPopupCancelAction.GetLocalizedResult())));
        }
        /// <summary>
        /// The message is formatted with the server name from the active session's context, so a
        /// session must exist when this is called.
        /// </summary>
        public void QueueLeaveServerPopup()
        {
            _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData(
                leaveServerPopupTitle.GetLocalizedResult(),
                leaveServerPopupMessage.GetLocalizedResult(_client.Session.Context.ServerInfo.name),
                new NotificationActionData(LoadServerSelectAsync, leaveServerPopupConfirmationAction.GetLocalizedResult()),
                new NotificationActionData(null, leaveServerPopupCancelAction.GetLocalizedResult())));
        }
        public void QueueExitAppPopup()
        {
            _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData(
                exitAppPopupTitle.GetLocalizedResult(),
                exitAppPopupMessage.GetLocalizedResult(),
                new NotificationActionData(ExitTangle, exitAppPopupConfirmationAction.GetLocalizedResult()),
                new NotificationActionData(null, exitAppPopupCancelAction.GetLocalizedResult())));
        }
        /// <summary>
        /// Declared async void so it can serve as the popup's parameterless confirm callback. The
        /// logout-time post is awaited before the login view loads, and a null or empty email skips
        /// the post entirely.
        /// </summary>
        private async void LoadLoginAsync()
        {
            Logout.Instance.HideCallEndButton();
            DateTime dt = DateTime.Now;
            // The pattern gives day-month-year, a comma, then 24-hour time. The invariant culture
            // keeps the digits and separators independent of the device locale.
            string logoutTimeInUTC = dt.ToString("dd-MM-yyyy,HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            string logentry = _client.Context.User.emailAddress;
            if (!(string.IsNullOrEmpty(logentry)))
            {
                await UpdateLogoutTimeAsync(logentry, logoutTimeInUTC);

            }

            // The token is cancelled when this component is destroyed, which stops a pending view
            // load.
            await _appViewController.LoadLogin(this.GetCancellationTokenOnDestroy());
        }

        /// <summary>
        /// The payload is built from the PlayerPrefs keys "userEmail" and "loginTime" plus the
        /// given time. Keys that are missing read back as empty strings.
        /// </summary>
        private async UniTask UpdateLogoutTimeAsync(string userEmail, string logoutTimeInIST)
        {
            try
            {
                // The anonymous type's property names become the JSON keys exactly as written:
                // LoginIP, logonTime, logoutTime.
                var logData = new
                {
                    LoginIP = PlayerPrefs.GetString("userEmail"),
                    logonTime = PlayerPrefs.GetString("loginTime"),
                    logoutTime = logoutTimeInIST,
                };

                string json = JsonConvert.SerializeObject(logData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                // A new HttpClient is created for this one post and disposed once the response
                // arrives.
                using (HttpClient client = new HttpClient())
                {
                    // The endpoint URL is looked up by the key "UserLog".
                    var response = await client.PostAsync(LinkLoader.GetLinkForButton("UserLog"), content);
                    if (response.IsSuccessStatusCode)
                    {
                        Debug.Log("Logout time updated successfully.");
                    }
                    else
                    {
                        Debug.LogError($"Failed to update logout time. Status Code: {response.StatusCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error updating logout time: " + ex.Message);
            }
        }

        private async void LoadServerSelectAsync()
        {
            await _appViewController.LoadServerSelect(_client.Context.User, this.GetCancellationTokenOnDestroy());
        }
        /// <summary>
        /// Reads the "emailInput" pref. If the trimmed value contains "support" (a case-sensitive
        /// match), the app quits only after the status post finishes. Any other value quits
        /// immediately.
        /// </summary>
        private void ExitTangle()
        {
            Debug.Log("playerpref exit ==== " + PlayerPrefs.GetString("emailInput"));
            if (PlayerPrefs.GetString("emailInput").Trim().Contains("support"))
            {
                // Forget runs the post fire-and-forget; the quit then happens inside
                // updateSupportUserLoginStatus.
                updateSupportUserLoginStatus(PlayerPrefs.GetString("emailInput"), false).Forget();
            }
            else
            {
                // Application.Quit has no effect while running in the Unity Editor.
                Application.Quit();
            }


        }
        /// <summary>
        /// Posts the email and login status as JSON to the endpoint keyed
        /// "updatesupportuserlistJsonAPI". It quits the application on every path: a success
        /// status, a failure status, or an exception.
        /// </summary>
        public static async UniTask updateSupportUserLoginStatus(string email, bool loginStatus)
        {
            try
            {
                EmailUpdateRequest requestPayload = new EmailUpdateRequest
                {
                    Email = email,
                    LoginStatus = loginStatus
                };
                Debug.LogWarning($"requestPayload={requestPayload}");
                string json = JsonConvert.SerializeObject(requestPayload);
                Debug.Log($"json={json}");
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {
                    var response = await client.PostAsync(LinkLoader.GetLinkForButton("updatesupportuserlistJsonAPI"), content);

                    if (response.IsSuccessStatusCode)
                    {
                        Debug.Log("Support User login status updated successfully.");
                    }
                    else
                    {
                        Debug.LogError($"Failed to update support user login status.");
                    }

                    // Quit runs after the response is received, whatever its status.
                    Application.Quit();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error updating support user login status: " + ex.Message);
                Application.Quit();
            }
        }




    }
}
