/*
 * Turns client connection events into analytics: a successful connection identifies the user and
 * tracks a login, and a failed connection maps recognised client and server error codes to error
 * events. Handlers are attached in the constructor and detached in Dispose, so the client must
 * stay alive until Dispose runs.
 */
using System;

namespace Tangle.AnalyticsProvider
{
    public class ClientAnalytics : IDisposable
    {
        private readonly IClient _client;
        private readonly IAnalyticsProvider _analytics;
        
        public ClientAnalytics(IClient client, IAnalyticsProvider analytics)
        {
            _client = client;
            _analytics = analytics;

            _client.Connected += OnClientConnected;
            _client.ConnectionFailed += OnConnectionFailed;
        }

        public void Dispose()
        {
            _client.Connected -= OnClientConnected;
            _client.ConnectionFailed -= OnConnectionFailed;
        }

        private void OnClientConnected()
        {
            // User ID and email are read from the client context at the moment of connection and
            // set before the login event is tracked.
            _analytics.SetUserID(_client.Context.User.userId.ToString());
            _analytics.SetUserProfile(PersonalStringDetails.Email, _client.Context.User.emailAddress);

            _analytics.Track(TrackedEvent.LoggedIn);
        }

        private void OnConnectionFailed(ServiceConnectionErrorWithContext error)
        {
            // Only the first two cases, client and server errors, send anything; the other five
            // cases are no-ops.
            error.Error.Switch(
                clientError =>
                {
                    // Client error codes other than these two are ignored and send no event.
                    switch (clientError.Code)
                    {
                        case ErrorCode.NO_SERVER_ACCESS:
                            _analytics.Track(TrackedEvent.ERR_NoServerAccess);
                            break;
                        case ErrorCode.GAME_VERSION_TOO_OLD:
                            _analytics.Track(TrackedEvent.ERR_VersionTooOld);
                            break;
                    }
                },
                serverError =>
                {
                    switch (serverError.Code)
                    {
                        case JalroLix.AbsurdServer.ErrorCode.AuthTokenExpired:
                            _analytics.Track(TrackedEvent.ERR_AuthTokenExpired);
                            break;
                        case JalroLix.AbsurdServer.ErrorCode.UserAccountDoesNotExist:
                            _analytics.Track(TrackedEvent.ERR_UserAccountDoesNotExist);
                            break;
                        case JalroLix.AbsurdServer.ErrorCode.WrongPassword:
                            _analytics.Track(TrackedEvent.ERR_WrongPassword);
                            break;
                        // Any server error code not listed above falls into one generic
                        // auth-failure event, so each server error sends exactly one event.
                        default:
                            _analytics.Track(TrackedEvent.ERR_AuthServerFailed);
                            break;
                    }
                },
                unhandled => {},
                already => {},
                already => {},
                cancelled => { },
                notReady => { });
        }
    }
}
