/*
 * Shows toasts for both sides of a knock. Construct subscribes two handlers to the knock service.
 * When this user knocks, a waiting toast is queued and then dismissed once the knock task ends,
 * with a follow-up toast for a denial, a timeout or a cancellation. When another member knocks, an
 * actionable toast offers allow and deny buttons wired to the response process, and a confirming
 * toast follows this user's answer. All text comes from the serialized localized strings, and
 * member names come from the profile directory.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Tangle.App.UI;
using UnityEngine.Localization;
using Tangle.App.Localization;
using Tangle.App.Unity.Localization;
using Zenject;

namespace Tangle.App.Unity
{
    public class KnockToastController : MonoBehaviour
    {
        /// <summary>
        /// These three are set only by Construct, so they stay null until injection has run.
        /// </summary>
        IKnockService _knockService;
        INotificationService _notificationSystem;
        PersistentData.MemberProfileDirectory _memberProfileDirectory;

        /// <summary>
        /// The strings are set in the inspector. requesterMessage takes the knocking member's name
        /// as its argument.
        /// </summary>
        [Header("Localization")]
        [SerializeField] private LocalizedString requesterMessage;
        [SerializeField] private LocalizedString knockerMessage;
        [SerializeField] private LocalizedString actionButtonAllowEntry;
        [SerializeField] private LocalizedString actionButtonDenyEntry;
        [SerializeField] private LocalizedString requesterAllowEntry;
        [SerializeField] private LocalizedString requesterDenyEntry;
        [SerializeField] private LocalizedString knockerAllowedEntry;
        [SerializeField] private LocalizedString knockerDeniedEntry;
        [SerializeField] private LocalizedString noAnswer;
        [SerializeField] private LocalizedString timedOut;

        /// <summary>
        /// Zenject calls this after the component is created, and it must run before either knock
        /// event fires.
        /// </summary>
        [Inject]
        public void Construct(IKnockService knockService, INotificationService notificationSystem, PersistentData.MemberProfileDirectory memberProfileDirectory)
        {
            _knockService = knockService;
            // These handlers are removed in OnDestroy; without that, the service would keep this
            // destroyed component alive and keep calling it.
            _knockService.KnockRequestProcessBegan += HandleKnockRequestProcessBegan;
            _knockService.KnockResponseProcessBegan += HandleKnockResponseProcessBegan;
            _notificationSystem = notificationSystem;
            _memberProfileDirectory = memberProfileDirectory;
        }

        public void OnDestroy()
        {
            // The check covers a component destroyed before injection, when Construct never set
            // the service.
            if (_knockService != null)
            {
                _knockService.KnockRequestProcessBegan -= HandleKnockRequestProcessBegan;
                _knockService.KnockResponseProcessBegan -= HandleKnockResponseProcessBegan;
                // Clearing the field makes a repeated OnDestroy skip the unsubscribe step.
                _knockService = null;
            }
            _notificationSystem = null;
        }

        /// <summary>
        /// Runs when this user sends a knock. The knockerMessage toast stays up while the answer is
        /// pending.
        /// </summary>
        void HandleKnockRequestProcessBegan(IKnockService knockService, KnockRequestProcess knockRequestProcess)
        {
            var toastData = new DefaultToastData(knockerMessage.GetLocalizedResult(), IToastData.ToastContext.Success);
            // The continuation keeps this local copy, so it can still queue toasts after OnDestroy
            // clears the field.
            var notificationSystem = _notificationSystem;
            // The returned handle is kept so the continuation can close this waiting toast; the
            // later ?. allows it to be null.
            var defaultToast = notificationSystem.QueueToast<DefaultToastData>(toastData);

            // ExecuteSynchronously runs this on whichever thread completes the knock task, so the
            // toast calls here may run off the main thread.
            knockRequestProcess.KnockTask.ContinueWith(ant =>
            {
                // A faulted task matches neither branch, so no follow-up toast is queued, but the
                // waiting toast is still dismissed.
                if (ant.IsCompletedSuccessfully)
                {
                    KnockResponse response = ant.Result;
                    switch (response.responseType)
                    {
                        // An accepted knock shows no extra toast; the pending toast is only
                        // dismissed.
                        case KnockResponse.ResponseType.EntryApproved:
                            break;
                        case KnockResponse.ResponseType.EntryDenied:
                            notificationSystem.QueueToast(new DefaultToastData(knockerDeniedEntry.GetLocalizedResult(), IToastData.ToastContext.Error));
                            break;
                        // A timeout shows noAnswer as a warning, while a cancellation below shows
                        // the same text as an error.
                        case KnockResponse.ResponseType.TimedOut:
                            notificationSystem.QueueToast(new DefaultToastData(noAnswer.GetLocalizedResult(), IToastData.ToastContext.Warning));
                            break;
                    }
                }
                else if (ant.IsCanceled)
                {
                    notificationSystem.QueueToast(new DefaultToastData(noAnswer.GetLocalizedResult(), IToastData.ToastContext.Error));
                }
                // Dismiss is guarded so that an error while closing the toast is logged and does
                // not fault the continuation.
                try { defaultToast?.Dismiss(); } catch (System.Exception ex) { Debug.LogError(ex); }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Runs when another member knocks and this user must answer.
        /// </summary>
        void HandleKnockResponseProcessBegan(IKnockService knockService, KnockResponseProcess knockResponseProcess)
        {
            // The name comes from the knocking user's id and falls back to a placeholder when no
            // profile is found.
            string userName = GetMemberName(knockResponseProcess.RemoteKnockRequest.knockingUserId);

            // The toast's timeout is the service's response timeout, so it expires at the same
            // moment the knock times out.
            var toastData = new ActionableToastData(
                requesterMessage.GetLocalizedResult(userName),
                new NotificationActionData(knockResponseProcess.AllowEntry, actionButtonAllowEntry.GetLocalizedResult()),
                new NotificationActionData(knockResponseProcess.DenyEntry, actionButtonDenyEntry.GetLocalizedResult()),
                knockService.ResponseTimeoutDuration, IToastData.ToastContext.Information);
            // As in the other handler, the local copy outlives OnDestroy clearing the field.
            var notificationSystem = _notificationSystem;
            // The handle lets the continuation close the buttons once the response task ends.
            var responseToast = notificationSystem.QueueToast<ActionableToastData>(toastData);

            // Here the task is this user's own answer; the toasts confirm the choice made, while
            // the other handler reports the outcome to the person knocking.
            knockResponseProcess.KnockResponseTask.ContinueWith(ant =>
            {
                // A faulted response task queues nothing but still dismisses the actionable toast.
                if (ant.IsCompletedSuccessfully)
                {
                    KnockResponse response = ant.Result;
                    switch (response.responseType)
                    {
                        case KnockResponse.ResponseType.EntryApproved:
                            notificationSystem.QueueToast(new DefaultToastData(requesterAllowEntry.GetLocalizedResult(), IToastData.ToastContext.Success));
                            break;
                        case KnockResponse.ResponseType.EntryDenied:
                            notificationSystem.QueueToast(new DefaultToastData(requesterDenyEntry.GetLocalizedResult(), IToastData.ToastContext.Error));
                            break;
                        case KnockResponse.ResponseType.TimedOut:
                            // On this side a timeout uses the timedOut string as a notice, rather
                            // than noAnswer.
                            notificationSystem.QueueToast(new DefaultToastData(timedOut.GetLocalizedResult(), IToastData.ToastContext.Notice));
                            break;
                    }
                }
                else if (ant.IsCanceled)
                {
                    notificationSystem.QueueToast(new DefaultToastData(noAnswer.GetLocalizedResult(), IToastData.ToastContext.Error));
                }
                // The actionable toast is dismissed in every case, whether an answer was given,
                // the time ran out or the task was cancelled.
                try { responseToast?.Dismiss(); } catch (System.Exception ex) { Debug.LogError(ex); }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Looks up the display name from the member profile directory.
        /// </summary>
        string GetMemberName(uint userID)
        {
            // If no profile is found, "User 42" (for userId 42) is shown, so the toast never lacks
            // a name.
            if (_memberProfileDirectory.TryGetMemberProfileForUserId(userID, out JalroLix.AbsurdServer.MembershipProfile<PersistentData.MemberProfileData> member))
                return member.data.DisplayName;
            else
            {
                Debug.LogError($"Can't get the member profile from userId {userID}.");
                return $"User {userID}";
            }
        }
    }

    
}
