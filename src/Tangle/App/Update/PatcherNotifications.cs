/*
 * Chooses which update notifications to show after each version check and queues them through the
 * notification service. Construct subscribes OnVersionChecked to the version check's Checked
 * event; Dispose unsubscribes and records the running version. On a check, an update flagged as in
 * progress, or a version change found through PatcherLogger, is first reported as failed, as
 * successful, or as patch notes for a major step. An optional or required update then raises a
 * toast whose update-now action opens a restart popup. Restarting sets the in-progress flag,
 * stores the current version and reloads the build-index-0 scene; the next check reads that state.
 */
using System;
using Tangle.App.Localization;
using Tangle.App.UI;
using Tangle.App.Unity;
using Tangle.App.Unity.Localization;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using Zenject;

namespace Tangle.App.Update
{
    public class PatcherNotifications : MonoBehaviour, IDisposable
    {
        [Header("Localization")]
        [SerializeField]
        private LocalizedString patcherUpdateAvailableMessage;
        [SerializeField]
        private LocalizedString patcherUpdateNowButtonText;
        [SerializeField]
        private LocalizedString patcherUpdateLaterButtonText;
        [SerializeField]
        private LocalizedString patcherUpdateSuccessfulMessage;
        [SerializeField]
        private LocalizedString patcherRestartRequiredTitle;
        [SerializeField]
        private LocalizedString patcherRestartRequiredMessage;
        [SerializeField]
        private LocalizedString patcherRestartNowButtonText;
        [SerializeField]
        private LocalizedString patcherRestartCancelButtonText;
        [SerializeField]
        private LocalizedString patcherUpdateFailedMessage;
        [SerializeField]
        private LocalizedString patcherUpdateFailedTryAgainButtonText;
        [SerializeField]
        private LocalizedString patcherUpdateFailedUpdateLaterButtonText;
        [SerializeField]
        private LocalizedString patcherUpdateRequiredMessage;

        /// <summary>
        /// Passed unchanged to the patch notes popup by QueuePatcherModalPopup.
        /// </summary>
        private const string TanglePatchNotesUrl = "https://patchnotes.example/download/";

        private PatcherLogger _patcherLogger;
        private IVersionCheck _versionCheck;
        private INotificationService _notifications;
        private IClient _client;
        private IAppViewController _appViewController;
        private ITangleLogger _logger;

        // An optional update needs to only be shown once while the user is using the patcher.
        // Users will close the patcher to update - and the message will reappear
        private bool _optionalNotificationShown;

        [Inject]
        public void Construct(
            PatcherLogger patcherLogger,
            IVersionCheck versionCheck,
            INotificationService notifications,
            IClient client,
            IAppViewController appViewController,
            ITangleLogger logger)
        {
            _patcherLogger = patcherLogger;
            _versionCheck = versionCheck;
            _notifications = notifications;
            _client = client;
            _appViewController = appViewController;
            _logger = logger;

            // No notification can appear before injection, because the handler is attached only
            // here and removed again in Dispose.
            _versionCheck.Checked += OnVersionChecked;
        }

        public void Dispose()
        {
            // The null checks cover Dispose running before Construct has injected anything.
            // Storing the running version makes later comparisons measure against this build.
            if (_patcherLogger is not null)
                _patcherLogger.SetTangleVersionBeforeUpdate(AppVersion.FromString(Application.version));
            if (_versionCheck is not null)
                _versionCheck.Checked -= OnVersionChecked;
        }

        private void OnVersionChecked(VersionCheckResult result)
        {
            // The flag is read and then cleared right away, whatever the outcome below, so one
            // restart started by RestartApplication is handled on only one check.
            var tangleIsCurrentlyUpdating = _patcherLogger.IsTangleCurrentlyUpdating();
            _patcherLogger.SetTangleUpdateProgress(false);
            // Example: stored 2.3.1 and running 2.4.0 make HasAnyUpdateOccured true because Minor
            // differs, even with the in-progress flag false.
            if (tangleIsCurrentlyUpdating || HasAnyUpdateOccured()) // A patch has occured between sessions
            {
                // Without a connection the update is reported as failed, and this call returns
                // before the optional or required prompts in the switch.
                if (!global::Unity.Services.RemoteConfig.Utilities.CheckForInternetConnection())
                {
                    QueueUpdateFailedToast();
                    return;
                }
                else if (result != VersionCheckResult.Normal)
                {
                    // Any result other than Normal after an update is also reported as failed and
                    // skips the switch.
                    QueueUpdateFailedToast();
                    return;
                }
                else
                {
                    // Example: stored 1.9.0 and running 2.0.0 give 1 < 2, so patch notes appear
                    // and the switch is skipped; stored 2.0.0 and running 2.0.1 take the success
                    // toast instead.
                    if (HaveCompletedMajorUpdate()) // on major update, display the patch notes
                    {
                        QueuePatcherModalPopup();
                        // Saving the running version makes HasAnyUpdateOccured false on later
                        // checks, so the same update is not announced again.
                        _patcherLogger.SetTangleVersionBeforeUpdate(AppVersion.FromString(Application.version));
                        return;
                    }
                    else
                    {
                        // Unlike the major branch, this path falls through to the switch, so an
                        // optional or required prompt can follow the success toast.
                        QueueUpdateSuccessfulToast();
                        _patcherLogger.SetTangleVersionBeforeUpdate(AppVersion.FromString(Application.version));
                    }
                }
            }
            switch (result)
            {
                // The guarded case comes first, so a repeated optional result returns before
                // reaching the case that queues the toast. Normal and any other result queue
                // nothing.
                case VersionCheckResult.OptionalUpdate when _optionalNotificationShown:
                    // prevent duplicate optional notifications
                    return;
                case VersionCheckResult.OptionalUpdate:
                    QueueUpdateAvailableToast();
                    _optionalNotificationShown = true;
                    break;
                case VersionCheckResult.Outdated:
                    QueueUpdateRequiredToast();
                    break;
            }
            
        }

        private void QueueUpdateAvailableToast()
        {
            var updateAvailableMessage = patcherUpdateAvailableMessage.GetLocalizedResult();
            var updateNowAction = patcherUpdateNowButtonText.GetLocalizedResult();
            var updateLaterAction = patcherUpdateLaterButtonText.GetLocalizedResult();
            // Update now opens the restart popup. The later action is an empty lambda, so that
            // button only dismisses the toast, because ToastActionButton dismisses after invoking.
            var updateNow = new NotificationActionData(QueueRestartRequiredPopup, updateNowAction);
            var updateLater = new NotificationActionData(() => { }, updateLaterAction);
            _notifications.QueueToast(new ActionableToastData(updateAvailableMessage, updateNow, updateLater));
        }

        /// <summary>
        /// Reuses the update-now label and the restart popup's cancel label; the cancel action does
        /// nothing beyond closing the toast.
        /// </summary>
        public void QueueUpdateRequiredToast()
        {
            var updateAvailableMessage = patcherUpdateRequiredMessage.GetLocalizedResult();
            var updateNowAction = patcherUpdateNowButtonText.GetLocalizedResult();
            var updateNow = new NotificationActionData(QueueRestartRequiredPopup, updateNowAction);
            var cancel = new NotificationActionData(() => { }, patcherRestartCancelButtonText.GetLocalizedResult());
            _notifications.QueueToast(new ActionableToastData(updateAvailableMessage, updateNow, cancel));
        }

        private void QueueRestartRequiredPopup()
        {
            var title = patcherRestartRequiredTitle.GetLocalizedResult();
            var message = patcherRestartRequiredMessage.GetLocalizedResult();
            var restartNow = new NotificationActionData(
                RestartApplication, 
                patcherRestartNowButtonText.GetLocalizedResult());
            var cancel = new NotificationActionData(() => { }, patcherRestartCancelButtonText.GetLocalizedResult());
            // The explicit type arguments pick the generic popup type for actionable popup data.
            _notifications.QueuePopup<IPopUp, ActionablePopUpData>(new ActionablePopUpData(title, message, restartNow, cancel));
        }

        private async void RestartApplication()
        {
            // The steps run in order: signal the patch request, leave a session view for server
            // select, set the in-progress flag and version, then unload every scene but build
            // index 0 and load it alone, so the next OnVersionChecked after the reload sees the
            // flag.
            TangleUpdater.PatchRequested();
            
            var currentView = _appViewController.CurrentView;
            if (currentView is ISessionView)
            {
                // Only a session view is left this way; the token ends the await if this component
                // is destroyed.
                await _appViewController.LoadServerSelect(_client.Context.User, this.GetCancellationTokenOnDestroy());
            }
            _patcherLogger.SetTangleUpdateProgress(true);
            _patcherLogger.SetTangleVersionBeforeUpdate(AppVersion.FromString(Application.version));
            
            await JalroLix.Tasks.SceneManagerAsync.UnloadAllScenesExcept(SceneManager.GetSceneByBuildIndex(0));
            await JalroLix.Tasks.SceneManagerAsync.LoadScene(SceneManager.GetSceneByBuildIndex(0).name, LoadSceneMode.Single);
        }

        public void QueuePatcherModalPopup(Action cancelAction = default)
        {
            // The popup shows today's long date in the current culture, not a release date, next
            // to Application.version; cancelAction defaults to null.
            _notifications.QueuePopup<PatchNotesPopup, PatchNotesPopupData>(new PatchNotesPopupData(
                TanglePatchNotesUrl, 
                DateTime.Today.ToString("D"), 
                Application.version, 
                cancelAction));
        }

        private void QueueUpdateFailedToast()
        {
            var updateAvailableMessage = patcherUpdateFailedMessage.GetLocalizedResult();
            var tryAgainAction = new NotificationActionData(
                QueueRestartRequiredPopup, 
            patcherUpdateFailedTryAgainButtonText.GetLocalizedResult());
            var cancelAction = new NotificationActionData(() => { }, patcherUpdateFailedUpdateLaterButtonText.GetLocalizedResult());
            _notifications.QueueToast(new ActionableToastData(updateAvailableMessage, tryAgainAction, cancelAction, context: IToastData.ToastContext.Warning));
        }

        private void QueueUpdateSuccessfulToast()
        {
            _notifications.QueueToast(new DefaultToastData(patcherUpdateSuccessfulMessage.GetLocalizedResult(), IToastData.ToastContext.Info));
        }

        // Only update the patch notes when a major update occurs!
        private bool HaveCompletedMajorUpdate()
        {
            // Example: stored 2.5.3 and current 3.0.0 return true; stored 3.1.0 and current 3.0.0
            // return false, because only an increase in Major counts. An uninitialized stored
            // value also returns true.
            var tangleVersionBeforeUpdate = _patcherLogger.GetTangleVersionBeforeUpdate();
            var tangleCurrentVersion = AppVersion.FromString(Application.version);
            if (tangleVersionBeforeUpdate.Uninitalized() || // first time usage of patcher
                tangleVersionBeforeUpdate.Major < tangleCurrentVersion.Major) // Major update yes patch notes
                return true;
            return false;
        }

        private bool HasAnyUpdateOccured()
        {
            // Only Major, Minor and Revision are compared, and a difference in either direction
            // counts, so a downgrade such as 2.4.0 to 2.3.0 also returns true.
            var tangleVersionBeforeUpdate = _patcherLogger.GetTangleVersionBeforeUpdate();
            var tangleCurrentVersion = AppVersion.FromString(Application.version);
            if (tangleVersionBeforeUpdate.Uninitalized() || 
                tangleVersionBeforeUpdate.Major != tangleCurrentVersion.Major ||
                tangleVersionBeforeUpdate.Minor != tangleCurrentVersion.Minor ||
                tangleVersionBeforeUpdate.Revision != tangleCurrentVersion.Revision)
                return true;
            return false;
        }
        // Starting Force* functions for testing notifications
        public void ForceUpdateToast()
        {
            QueueUpdateAvailableToast();
        }
        public void ForceRestartPopup()
        {
            QueueRestartRequiredPopup();
        }
        public void ForcePatcherModal()
        {
            QueuePatcherModalPopup();
        }
        public void ForceUpdateFailedToast()
        {
            QueueUpdateFailedToast();
        }
        public void ForceUpdateSuccessfulToast()
        {
            QueueUpdateSuccessfulToast();
        }
    }
}
