/*
 * Opens the app by resolving a signed-in user and then loading the session, server select or login
 * view. Open tries an explicit auth token first, then email and password, then a remembered token,
 * and turns login failures into toasts. Once it has a user, it fetches the user's memberships to
 * choose between going straight to a named server and showing server select. IsClosed guards Open
 * and Close so each takes effect once per open/close cycle. Close disposes the two cancellation
 * token sources.
 */
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using OneOf.Types;
using System.Linq;
using System.Threading;
using Tangle.App.Localization;
using Tangle.App.Preferences;
using Tangle.App.UI;

namespace Tangle.App
{
    public class TangleApp : System.IDisposable
    {
        /// <summary>
        /// Starts true so the first Open proceeds. Open sets it false, and Close sets it back.
        /// </summary>
        public bool IsClosed { get; private set; } = true;

        private readonly IAppViewController _viewController;
        private readonly IPreferencesProvider _preferencesProvider;
        private readonly INotificationService _notifications;
        private readonly ILocalizationProvider _localization;
        private readonly ITangleBackendProvider _backend;
        private readonly IFeatureSet _featureSet;
        private readonly ITangleLogger _logger;
        
        private CancellationTokenSource _appCancellation;
        private CancellationTokenSource _viewCancellation;

        public TangleApp(IAppViewController viewController, ITangleBackendProvider backend, IPreferencesProvider preferencesProvider,
            INotificationService notifications, ILocalizationProvider localizationProvider, IFeatureSet featureSet, ITangleLogger logger)
        {
            _featureSet = featureSet;
            _logger = logger;
            _appCancellation = new CancellationTokenSource();
            _viewCancellation = new CancellationTokenSource();
            _viewController = viewController;
            _preferencesProvider = preferencesProvider;
            _notifications = notifications;
            _backend = backend;
            _localization = localizationProvider;
        }

        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _viewCancellation);
            CancellationTokenSourceUtility.Release(ref _appCancellation);
        }

        public async UniTask Open(string email = null, string password = null, string authToken = null, string server = null, CancellationToken cancellationToken = default)
        {
            // A second Open while already open returns at once. IsClosed is set false before any
            // await, so overlapping calls also return here.
            if (IsClosed == false)
            {
                return;
            }

            // IsClosed stays false whatever happens below, including a failed login. Only Close
            // resets it.
            IsClosed = false;

            User user = null;

            try
            {
                // A non-blank auth token wins, then an email with a non-empty password, then the
                // remembered token when RememberMe is set. If none applies, user stays null and
                // the login view loads.
                if (string.IsNullOrWhiteSpace(authToken) == false)
                {
                    user = await _backend.Profile(authToken, cancellationToken);
                }
                else if (string.IsNullOrWhiteSpace(email) == false && string.IsNullOrEmpty(password) == false)
                {
                    user = await _backend.Login(email, password, cancellationToken);
                }
                else if (_preferencesProvider.RememberMe.GetValue())
                {
                    string rememberedAuthToken = _preferencesProvider.Authentication.GetValue();
                    if (string.IsNullOrWhiteSpace(rememberedAuthToken) == false)
                    {
                        user = await _backend.Profile(rememberedAuthToken, cancellationToken);
                    }
                }
            }
            catch (MessageException e)
            {
                // Each known server code maps to its own toast. Only the credential and token
                // failures also clear the stored auth token, so the next Open does not try the
                // same remembered token.
                if (e.code == JalroLix.AbsurdServer.ErrorCode.HTTP_BAD_VERSION)
                {
                    _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "PleaseUpdateTangle"), IToastData.ToastContext.Update));
                }
                else if (e.code == JalroLix.AbsurdServer.ErrorCode.INVALID_EMAIL_AND_PASSWORD)
                {
                    _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "CredentialsInvalid"), IToastData.ToastContext.UserWarning));
                    _preferencesProvider.Authentication.SetValue(string.Empty);
                }
                else if (e.code is JalroLix.AbsurdServer.ErrorCode.AUTH_TOKEN_INVALID or JalroLix.AbsurdServer.ErrorCode.NotAuthorized)
                {
                    _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "AUTH_TOKEN_INVALID"), IToastData.ToastContext.UserWarning));
                    _preferencesProvider.Authentication.SetValue(string.Empty);
                }
                else
                {
                    // Unrecognized codes show a generic message with the code as its argument, and
                    // are logged.
                    _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "UNKNOWN_ERROR", e.code), IToastData.ToastContext.UserWarning));
                    _logger.Error($"While logging in to Tangle, message exception thrown: {e}");
                }
            }
            catch (System.Exception e) when (e is not System.OperationCanceledException)
            {
                var errorMessage = e.Message;
                // Both web and HTTP request exceptions count as no internet connection. The
                // exception message becomes the toast argument.
                if (e is System.Net.WebException
                    || e is System.Net.Http.HttpRequestException)
                {
                    _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "NO_INTERNET_CONNECTION", errorMessage), IToastData.ToastContext.UserWarning));
                    _logger.Error($"No internet detected, message exception thrown: {e}");
                }
                else
                {
                    _notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "UNKNOWN_ERROR", errorMessage), IToastData.ToastContext.UserWarning));
                    _logger.Error($"While logging in to Tangle, exception thrown: {e}");
                }
            }

            // After a caught failure, user is still null, so the login view is loaded.
            if (user != null)
            {
                _preferencesProvider.IsNewToTangle.SetValue(false);

                Membership[] allOwnMemberships = await _backend.GetAllOwnMemberships(user.authToken, cancellationToken);
                // The server argument may be a membership name or the serverId as text. The first
                // membership matching either one is chosen.
                Membership targetMembership = allOwnMemberships.FirstOrDefault(m => m.name == server || m.serverId.ToString() == server);
                // A non-empty name marks a found membership. No match leaves the default value,
                // and the user goes to server select.
                if (string.IsNullOrEmpty(targetMembership.name) == false)
                {
                    Server serverInfo = targetMembership.ExtractServerInfo();
                    // Server select does this when a server is chosen there.
                    await _featureSet.SetCurrentMembership(user, targetMembership, cancellationToken);
                    await _viewController.LoadSession(user, serverInfo, cancellationToken);
                }
                else
                {
                    await _viewController.LoadServerSelect(user, cancellationToken);
                }
            }
            else
            {
                await _viewController.LoadLogin(cancellationToken);
            }
        }

        public void Close()
        {
            // Repeated Close calls return here, so Dispose runs once per open.
            if (IsClosed)
            {
                return;
            }

            IsClosed = true;
            Dispose();
        }

    }
}
