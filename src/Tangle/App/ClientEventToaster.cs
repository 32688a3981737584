/*
 * Turns client connection events into localized error toasts. The constructor attaches
 * OnClientDisconnected and OnClientConnectionFailed to the client's events, and Dispose detaches
 * them, so toasts appear only between construction and disposal. Each handler maps the event's
 * union case to a localization table and key, and for some cases also an error code. It then
 * queues an ErrorToastData tagged as an API error. Cases with no mapping produce no toast.
 */
using System;
using Tangle.App.Localization;
using Tangle.App.UI;
using Zenject;

namespace Tangle.App
{
    public class ClientEventToaster : IDisposable
    {
        private readonly IClient _client;
        private readonly INotificationService _notifications;
        private readonly ILocalizationProvider _localization;
        private readonly ITangleLogger _logger;

        public ClientEventToaster(IClient client, INotificationService notifications, ILocalizationProvider localization, ITangleLogger logger)
        {
            _notifications = notifications;
            _client = client;
            _localization = localization;
            _logger = logger;

            // These handlers stay attached to the client until Dispose runs, and until then the
            // client keeps a reference to this object.
            _client.Disconnected += OnClientDisconnected;
            _client.ConnectionFailed += OnClientConnectionFailed;
        }

        public void Dispose()
        {
            _client.Disconnected -= OnClientDisconnected;
            _client.ConnectionFailed -= OnClientConnectionFailed;
        }

        void OnClientDisconnected(ClientDisconnectReason clientDisconnect)
        {
            // Switch runs exactly one of the three lambdas, the one matching the case the
            // disconnect reason holds.
            clientDisconnect.Switch(requested =>
                {
                    // Do not show any messages in the case of a user-requested disconnect.
                },
                serviceDisconnected =>
                {
                    var contextKey = "";
                    // TryPickT1 and TryPickT2 test for the reason's second and third alternatives.
                    // Any other alternative reaches the return below, so nothing is shown.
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
                invalidAuthorization =>
                {
                    ILocalizedResult localizedResult;

                    // A monitor that implements IVersionCheck gets the invalid-version message.
                    // Any other monitor type falls back to the lost-authorization message.
                    switch (invalidAuthorization.Monitor)
                    {
                        case IVersionCheck:
                            localizedResult = _localization.GetLocalizedResult(LocalizedTableName.Session, "DISCONNECTED_REASON_INVALID_VERSION");
                            break;
                        default:
                            localizedResult = _localization.GetLocalizedResult(LocalizedTableName.Session, "DISCONNECTED_REASON_LOST_AUTHORIZATION");
                            break;
                    }

                    _notifications.QueueToast(new ErrorToastData(localizedResult, IToastData.ToastContext.APIError));
                });
        }

        void OnClientConnectionFailed(ServiceConnectionErrorWithContext serviceConnectionError)
        {
            // Whichever lambda Switch runs fills these three locals, and they are read after it.
            // An empty key means no toast.
            LocalizedTableName tableName = null;
            string keyID = string.Empty;
            object[] args = null;

            serviceConnectionError.Error.Switch(
                clientError =>
                {
                    // Only these two client codes produce a message. Any other client code leaves
                    // keyID empty, so the method returns without a toast.
                    switch (clientError.Code)
                    {
                        case ErrorCode.JOIN_WITH_NO_AVAILABLE_ASSETS:
                            tableName = LocalizedTableName.ServerSelect;
                            keyID = "NoServersAvailable";
                            break;
                        case ErrorCode.VERSION_CHECK_FAILED:
                            tableName = LocalizedTableName.Session;
                            keyID = "DISCONNECTED_REASON_INVALID_VERSION";
                            break;
                    }
                },
                serverError =>
                {
                    switch (serverError.Code)
                    {
                        case JalroLix.AbsurdServer.ErrorCode.AUTH_TOKEN_INVALID:
                            tableName = LocalizedTableName.LoginFlow;
                            keyID = "AUTH_TOKEN_EXPIRED";
                            break;
                        case JalroLix.AbsurdServer.ErrorCode.INVALID_EMAIL_AND_PASSWORD:
                        // These two codes set no key. Although args is still filled below, the
                        // empty-key check then returns without a toast.
                        case JalroLix.AbsurdServer.ErrorCode.ALREADY_MEMBER_OF_SERVER:
                            break;
                        case JalroLix.AbsurdServer.ErrorCode.PASSWORD_TOKEN_INVALID:
                        case JalroLix.AbsurdServer.ErrorCode.PASSWORD_TOKEN_EXPIRED:
                            tableName = LocalizedTableName.LoginFlow;
                            keyID = "AUTH_TOKEN_INVALID";
                            break;
                        default:
                            tableName = LocalizedTableName.LoginFlow;
                            keyID = "UNKNOWN_ERROR";
                            break;
                    }
                    // The server error's text becomes the only format argument for whichever key
                    // was chosen above.
                    args = new object[] {serverError.ToString()};
                },
                unhandledError =>
                {
                    tableName = LocalizedTableName.LoginFlow;
                    keyID = "UNKNOWN_ERROR";
                },
                alreadyConnected => { },
                alreadyConnecting => { },
                cancelled => { },
                notReady => { });

            // This is reached with an empty key for unmapped client codes, for the two silent
            // server codes, and for the already-connected, already-connecting, cancelled and
            // not-ready cases.
            if (string.IsNullOrWhiteSpace(keyID))
            {
                return;
            }

            // A key with no table is logged as a warning and shown to no one, rather than passed
            // to GetLocalizedResult with a null table.
            if (tableName is null)
            {
                _logger.Warning($"Localization key was chosen without a localization table. ({keyID})");
                return;
            }
            _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(tableName, keyID, args), IToastData.ToastContext.APIError));
        }
    }
}
