/*
 * Counts rejected logins and turns them into warning and lockout toasts. Callers check IsLockedOut
 * before a login and report each server rejection to CaptureUnsuccessfulLoginAttempt. Reaching the
 * limit, or receiving a Frozen error code, fills the counter and starts a timer that resets it
 * after the configured minutes. Until then, IsLockedOut returns true and shows the lockout toast
 * on every call.
 */
using System;
using Tangle.App.Localization;
using Tangle.App.Unity.Localization;
using Tangle.App.UI;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    using ErrorCode = JalroLix.AbsurdServer.ErrorCode;

    /// <summary>
    /// Provides a way to set a temporary lockout for valid logins after a certain amount of invalid attempts to
    /// log in to the app.
    /// </summary>
    public class LoginTimeout : MonoBehaviour
    {
        /// <summary>
        /// With the defaults, attempts 1 and 2 pass silently, attempts 3 and 4 warn with 2 and then
        /// 1 attempt left, and the fifth locks login for one minute.
        /// </summary>
        [SerializeField] private int maxLoginAttempts = 5;
        [SerializeField] private int loginAttemptsBeforeWarning = 3;
        [SerializeField] private int minutesBeforeNextLogin = 1;

        [Header("Localization")]

        [SerializeField]
        private LocalizedString lockedContent;
        [SerializeField]
        private LocalizedString warningContent;

        private INotificationService _notifications;
        
        private int _incorrectLoginAttempts = 0;

        /// <summary>The remaining login attempts before rate limiting will occur.</summary>
        private int RemainingAttempts => maxLoginAttempts - _incorrectLoginAttempts;
        
        [Inject]
        public void Construct(INotificationService notifications)
        {
            _notifications = notifications;
        }

        /// <summary>Returns true if the client has exceeded their login attempts.</summary>
        public bool IsLockedOut()
        {
            // Showing the lockout toast is a side effect of every check that finds the user locked
            // out.
            if (RemainingAttempts > 0)
                return false;
                
            ShowRateLimitNotification();
            return true;
        }

        /// <summary>
        /// Records rejected login attempts and shows feedback based on the number of attempts made.
        /// No warning is given for "Frozen" attempts, which is attempts made by a client that we have solid evidence
        /// to believe are misbehaving.
        /// </summary>
        public void CaptureUnsuccessfulLoginAttempt(ErrorCode serverErrorCode)
        {
            RecordInvalidLoginAttempt();

            // A Frozen code locks login at once whatever the count, because the counter is then
            // forced to the maximum.
            if (serverErrorCode == ErrorCode.Frozen || RemainingAttempts == 0)
            {
                _incorrectLoginAttempts = maxLoginAttempts;
                // The delay is cancelled if this component is destroyed.
                LockLoginForDuration(minutesBeforeNextLogin, this.GetCancellationTokenOnDestroy()).Forget();
                ShowRateLimitNotification();
            }
            else if (NearingMaxLoginAttempts())
            {
                ShowLoginAttemptWarningNotification();
            }
        }

        private void RecordInvalidLoginAttempt()
        {
            _incorrectLoginAttempts++;
        }

        private bool NearingMaxLoginAttempts()
        {
            // Warnings are off entirely unless the maximum is above the threshold. For example, a
            // maximum of 3 with a threshold of 3 never warns and locks on the third failure.
            return maxLoginAttempts > loginAttemptsBeforeWarning && _incorrectLoginAttempts >= (loginAttemptsBeforeWarning);
        }

        private async UniTaskVoid LockLoginForDuration(int minutes, System.Threading.CancellationToken cancellationToken)
        {
            // The true argument makes the delay ignore Time.timeScale, so the countdown runs in
            // unscaled time.
            await UniTask.Delay(TimeSpan.FromMinutes(minutes), true, PlayerLoopTiming.Update, cancellationToken);
            _incorrectLoginAttempts = 0;
        }

        private void ShowLoginAttemptWarningNotification()
        {
            // Passes the remaining attempt count as the argument for the localized warning text.
            ShowErrorToast(warningContent.GetLocalizedResult(RemainingAttempts), IToastData.ToastContext.Warning);
        }

        private void ShowRateLimitNotification()
        {
            ShowErrorToast(lockedContent.GetLocalizedResult(minutesBeforeNextLogin), IToastData.ToastContext.Warning);
        }

        private void ShowErrorToast(ILocalizedResult localizedMessage, IToastData.ToastContext errorToastState)
        {
            _notifications.QueueToast(new ErrorToastData(localizedMessage, errorToastState));
        }
    }
}
