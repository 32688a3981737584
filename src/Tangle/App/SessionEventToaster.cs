/*
 * Reacts to session connection events with toasts. On connect, it checks whether the current
 * membership's subscription is trialing with billing due within a week. If so, it queues an
 * actionable toast whose primary button opens the server admin URL. Every connection failure
 * produces an error toast, and service disconnects produce one for lost connection or lost
 * authorization. A single cancellation token source ties the subscription fetch to the current
 * connection: it is replaced on each connect and released on disconnect and on Dispose.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using OneOf.Types;
using Tangle.App.Localization;
using Tangle.App.UI;
using Zenject;
using Exception = System.Exception;

namespace Tangle.App
{
    public class SessionEventToaster : IInitializable, IDisposable
    {
        private readonly INotificationService _notifications;
        private readonly ILocalizationProvider _localization;
        private readonly ITangleBackendProvider _backendProvider;
        private readonly IFeatureSet _featureSet;
        private readonly ITangleLogger _logger;
        private readonly IUrlOpener _urlOpener;
        private readonly Session _session;

        /// <summary>
        /// Created in OnSessionConnected and released in OnSessionDisconnected and Dispose. Its
        /// token is passed to the subscription request.
        /// </summary>
        CancellationTokenSource _disconnectCancellationTokenSource;

        public SessionEventToaster(INotificationService notifications, ILocalizationProvider localization, ITangleBackendProvider backendProvider, IFeatureSet featureSet,
            ITangleLogger logger, IUrlOpener urlOpener, Session session)
        {
            _notifications = notifications;
            _localization = localization;
            _backendProvider = backendProvider;
            _featureSet = featureSet;
            _logger = logger;
            _urlOpener = urlOpener;
            _session = session;
            _session.Connected += OnSessionConnected;
            _session.ConnectionFailed += OnSessionConnectionFailure;
            _session.Disconnected += OnSessionDisconnected;
        }

        public void Initialize()
        {
            // A connect that happened before the handlers were attached raised no event here, so
            // an already connected session is handled directly.
            if (_session.ConnectionState is SessionConnectionState.Connected)
                OnSessionConnected();
        }

        public void Dispose()
        {
            _session.Connected -= OnSessionConnected;
            _session.ConnectionFailed -= OnSessionConnectionFailure;
            _session.Disconnected -= OnSessionDisconnected;
            
            // The token source is released here too, since OnSessionConnected may have left one
            // behind.
            CancellationTokenSourceUtility.Release(ref _disconnectCancellationTokenSource);
        }

        async void OnSessionConnected()
        {
            // Any source left from an earlier connect is released before a new one is made, so
            // each connect gets its own token.
            CancellationTokenSourceUtility.Release(ref _disconnectCancellationTokenSource);
            _disconnectCancellationTokenSource = new CancellationTokenSource();

            // Every later step reads the current membership's serverId, so a missing membership is
            // logged and ends the check.
            if (_featureSet.CurrentMembership.HasValue == false)
            {
                _logger.Error("No membership assigned to feature set before connecting to session.");
                return;
            }

            // A user without upgrade privileges gets no renewal toast, and no request is made.
            if (_featureSet.HasUpgradePrivileges() == false)
            {
                return;
            }

            OneOf.OneOf<Subscription, JalroLix.AbsurdServer.ErrorCode> result = await _backendProvider.GetSubscription(_session.Context.User.authToken, _featureSet.CurrentMembership.Value.serverId, _disconnectCancellationTokenSource.Token);
            // TryPickT1 succeeds on the error side. On success, the subscription comes out in the
            // second out variable.
            if (result.TryPickT1(out JalroLix.AbsurdServer.ErrorCode errorCode, out Subscription subscription))
            {
                _logger.Error($"Failed to fetch subscription. We do not know if a subscription renewal should be shown. {errorCode}");
                return;
            }

            // Only trialing subscriptions lead to a toast. Any other status ends the check
            // silently.
            if (subscription.remoteStatus != SubscriptionRemoteStatus.trialing)
            {
                return;
            }

            if (subscription.nextBillingAt is null)
            {
                _logger.Error("Subscription is trialing, but next billing data is null.");
                return;
            }

            // The text must match this exact pattern, including the three-digit milliseconds. Text
            // in any other shape fails to parse and is logged.
            if (System.DateTime.TryParseExact(subscription.nextBillingAt, "yyyy-MM-ddTHH:mm:ss.fffZ", null, System.Globalization.DateTimeStyles.None, out System.DateTime parsedBillingDateTime) == false)
            {
                _logger.Error($"Failed to parse next billing date: {subscription.nextBillingAt}.\nExpected format: yyyy-MM-ddTHH:mm:ss.fffZ");
                return;
            }

            // The parsed time is subtracted from UtcNow, so it is treated as UTC. A billing time
            // in the past gives a negative span.
            var billingTimeSpan = parsedBillingDateTime - System.DateTime.UtcNow;

            // Ceiling rounds any part day up. For example, 6.2 days becomes 7 and ends the check,
            // while 5.9 becomes 6 and continues. A past billing time gives zero or less and also
            // continues.
            int ceiledDaysRemaining = (int)System.Math.Ceiling(billingTimeSpan.TotalDays);
            if (ceiledDaysRemaining >= 7)
            {
                return;
            }

            // Only the T0 case carries a URL. Any other case is logged and no toast is shown.
            var result2 = _featureSet.GetServerAdminUrlForCurrentMembership();
            if (result2.TryPickT0(out var url, out var other) == false)
            {
                _logger.Error($"Failed to get server admin url for current membership: {other}\nIf subscriptions are not live, this is expected.");
                return;
            }

            NotificationActionData primaryActionData = new NotificationActionData
            (
                () => _urlOpener.OpenURL(url),
                _localization.GetLocalizedResult(LocalizedTableName.Session, "TOAST_FREE_FEATURES_WARNING_UPGRADE_NOW")
            );

            // The secondary button has a label but no action. NotificationActionData accepts a
            // null Action.
            NotificationActionData secondaryActionData = new NotificationActionData
            (
                null,
                _localization.GetLocalizedResult(LocalizedTableName.Session, "TOAST_FREE_FEATURES_WARNING_UPGRADE_LATER")
            );

            // The message argument is billingTimeSpan.Days, the whole-day part of the span; for
            // example, 5.9 days gives 5.
            ILocalizedResult renewMessage = _localization.GetLocalizedResult(LocalizedTableName.Session, "TOAST_RENEW_SUBSCRIPTION", billingTimeSpan.Days);
            _notifications.QueueToast(new ActionableToastData(renewMessage, primaryActionData, secondaryActionData));
        }

        void OnSessionDisconnected(SessionDisconnectReason sessionDisconnect)
        {
            // A disconnect releases the token source, so the next connect starts with a fresh one.
            CancellationTokenSourceUtility.Release(ref _disconnectCancellationTokenSource);

            // Of the four disconnect cases, only the second can show a toast.
            sessionDisconnect.Switch(_ =>
                {
                    // Do not show any messages in the case of a user-requested disconnect.
                },
                serviceDisconnected =>
                {
                    string contextKey;
                    // The reason's second alternative means lost connection and its third means
                    // lost authorization. Anything else shows nothing.
                    if (serviceDisconnected.Reason.TryPickT1(out _, out var _))
                    {
                        contextKey = "DISCONNECTED_REASON_LOST_CONNECTION";
                    }
                    else if (serviceDisconnected.Reason.TryPickT2(out _, out var _))
                    {
                        contextKey = "DISCONNECTED_REASON_LOST_AUTHORIZATION";
                    }
                    else
                    {
                        return;
                    }

                    var localizedResult = _localization.GetLocalizedResult(LocalizedTableName.Session, contextKey);
                    _notifications.QueueToast(new ErrorToastData(localizedResult, IToastData.ToastContext.APIError));
                },
                _ =>
                {
                },
                _ =>
                {
                    // Ignore this path, as it's already handled elsewhere.
                });
        }

        void OnSessionConnectionFailure(ServiceConnectionErrorWithContext serviceConnectionError)
        {
            // This generic message gets the raw error value as its argument. It is used unless a
            // client error code below picks a more specific key.
            var localizedResult = _localization.GetLocalizedResult(LocalizedTableName.ServerSelect, "FailedToConnectReason", serviceConnectionError.Error.Value);

            // Only client errors are inspected. Server errors and every other case keep the
            // generic message, and a toast is queued in every case.
            if(serviceConnectionError.Error.TryPickT0(out var clientError, out OneOf.OneOf<ServerError, UnhandledError, AlreadyConnected, AlreadyConnecting, Cancelled, NotReady> _))
            {
                switch(clientError.Code)
                {
                    case ErrorCode.DUPLICATE_SESSION_ID:
                        localizedResult = _localization.GetLocalizedResult(LocalizedTableName.ServerSelect, "DuplicateSessionID");
                        break;
                    case ErrorCode.FAILED_TO_CONNECT:
                        localizedResult = _localization.GetLocalizedResult(LocalizedTableName.ServerSelect, "FailedToConnect");
                        break;
                }
            }
            _notifications.QueueToast(new ErrorToastData(localizedResult, IToastData.ToastContext.APIError));
        }
    }
}
