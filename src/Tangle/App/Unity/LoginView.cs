/*
 * Drives the login screen as a two-stage form. Clicks on the form's login button become an async
 * stream handled one at a time, and each submission first checks that the backend is reachable.
 * While only the email field is shown, a submission validates the email and reveals the full form
 * on success; otherwise it logs in with email and password and hands the user to server selection.
 * Backend calls return OneOf unions: success first, then a server ErrorCode or MessageException,
 * then a client-side Tangle.ErrorCode. Failures feed the lockout counter, inline form errors, the
 * log, or an error toast that the next submission dismisses.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using OneOf;
using OneOf.Types;
using Tangle.App;
using Tangle.App.Preferences;
using Tangle.App.Telemetry;
using Tangle.App.UI;
using Tangle.App.Unity.Localization;
using Unity.Services.RemoteConfig;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using Zenject;
using JalroLix.AbsurdServer;

namespace Tangle.App.Unity
{
    using ErrorCode = JalroLix.AbsurdServer.ErrorCode;

    public class LoginView : MonoBehaviour, IView
    {
        [Header("Localization")]
        [SerializeField]
        private LocalizedString serverConnectionFailed;
        [SerializeField]
        private LocalizedString noInternetConnection;
        
        [Header("Debugging")]
        [SerializeField]
        private bool simulateNoWifi;
        
        private ITangleLogger _logger;
        
        /// <summary>
        /// Counts failed attempts; while it reports a lockout, submissions are ignored.
        /// </summary>
        private LoginTimeout _loginTimeout;
        private LoginForm _loginForm;

        /// <summary>
        /// Holds the most recently queued error toast; each new failure toast overwrites it, and
        /// the next submission dismisses it.
        /// </summary>
        private IToast                  _loginViewErrorToast;
        private IAppViewController      _appViewController;
        private ITangleBackendProvider  _backendProvider;
        private IPerformanceTracker     _performanceTracker;
        private IPreferencesProvider    _prefs;
        private INotificationService     _notifications;


        [Inject]
        public void Construct(IAppViewController appViewController, ITangleBackendProvider backendProvider,
            IPerformanceTracker performanceTracker, IPreferencesProvider prefs, INotificationService notifications,
            LoginForm loginForm, LoginTimeout loginTimeout, ITangleLogger logger)
        {
            _appViewController   = appViewController;
            _backendProvider     = backendProvider;
            _performanceTracker  = performanceTracker;
            _prefs               = prefs;
            _notifications       = notifications;
            _loginForm           = loginForm;
            _loginTimeout        = loginTimeout;
            _logger              = logger;
        }
        
        /// <summary>
        /// Calls PerformanceSettings.Limit on every focus change, passing true when the app loses
        /// focus, together with the stored low-performance preference.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            var lowPerfMode = _prefs.LowPerfEnabled.GetValue();
            PerformanceSettings.Limit(!focus, lowPerfMode);
        }

        public async UniTask Load(CancellationToken cancellationToken)
        {
            await UniTask.CompletedTask;
            PerformanceSettings.Setup(_prefs.LowPerfEnabled.GetValue());
            
            // Clicks become an async sequence that completes when this component is destroyed.
            var loginClickStream = _loginForm.loginButtonClicked
                .OnInvokeAsAsyncEnumerable(this.GetCancellationTokenOnDestroy());

            // ForEachAwait awaits each submission before taking the next click, so rapid clicks
            // queue instead of running concurrently; Forget lets Load return without waiting for
            // the stream.
            loginClickStream
                .ForEachAwaitWithCancellationAsync(async (_, token) => await SubmitLoginForm(token),
                    this.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTask SubmitLoginForm(CancellationToken cancellationToken)
        {
            // Don't submit if the user is locked out
            if (_loginTimeout.IsLockedOut()) return;
            // Clears the previous attempt's error toast before the new checks run.
            _loginViewErrorToast?.Dismiss();
            var serverConnectionResult = await CheckServerConnection(cancellationToken);
            // On failure, the remainder splits into a server ErrorCode, reported as a server
            // failure, and a client Tangle.ErrorCode, reported as no connection.
            if (!serverConnectionResult.TryPickT0(out _, out var serverErrorCodeOrClientErrorCode))
            {
                serverErrorCodeOrClientErrorCode.Switch(serverErrorCode =>
                    {
                        QueueServerConnectionFailureToast(serverErrorCode);
                    },
                    clientErrorCode =>
                    {
                         QueueClientConnectionFailureToast(clientErrorCode);
                    });
                return;
            }
            

            // The span is requested only after the server has responded, so attempts against an
            // unreachable server are not tracked.
            var performanceTracking = _performanceTracker.GetOrCreateActiveSpan("Login Sequence", nameof(LoginView), nameof(SubmitLoginForm));
            
            // First stage: only the email is submitted. A valid email reveals the rest of the
            // form, and the user submits again to reach the password stage.
            if (_loginForm.OnlyEmailFieldShown)
            {
                var emailCheckResult = await CheckEmailIsValid(_loginForm.Email, cancellationToken);
                if (emailCheckResult.TryPickT0(out _, out var errorCodeOneOf))
                {
                    _loginForm.ShowAdvancedView();
                    return;
                }

                errorCodeOneOf.Switch(
                    serverErrorCode =>
                    {
                        switch (serverErrorCode)
                        {
                            case ErrorCode.UserAccountUnknown:
                                _loginForm.ShowIncorrectEmailError();
                                break;
                            // Rate limiting counts toward the lockout; any other unexpected code
                            // is only logged and shows nothing to the user.
                            case ErrorCode.TooManyRequests:
                                _loginTimeout.CaptureUnsuccessfulLoginAttempt(serverErrorCode);
                                break;
                            default:
                                _logger.Error($"Exception thrown while calling " +
                                              $"_app.Client.Backend.CheckEmail() with {_loginForm.Email}," +
                                              $" exception: {serverErrorCode}");
                                break;
                        }
                    },
                    QueueClientConnectionFailureToast);
                

                return;
            }
            
            
            var loginResult = await AttemptUserLogIn(_loginForm.Email, _loginForm.Password, cancellationToken);

            // Three outcomes: a User, a MessageException from the server (including wrapped HTTP
            // failures), or a client error that queues a no-connection toast.
            loginResult.Switch(user =>
                {
                    // The token is stored only when Remember Me is set; otherwise this branch
                    // leaves the stored value untouched.
                    if (_loginForm.RememberMe) _prefs.Authentication.SetValue(user.authToken);
                    _loginForm.SendUserLogDataAsync().Forget();
                    // A support user is reported as signed in once the server has taken the password.
                    if (_loginForm.Email.Contains("support"))
                    {
                        PlayerPrefs.SetString("emailInput", _loginForm.Email);
                        Debug.Log("playerpref ==== " + PlayerPrefs.GetString("emailInput"));
                        _loginForm.updateSupportUserLoginStatus(_loginForm.Email, true).Forget();
                    }
                    // CancellationToken.None keeps the navigation from being cancelled when this
                    // view is destroyed.
                    _appViewController.LoadServerSelect(user, CancellationToken.None);
                },
                messageException =>
                {
                    // Any server-side login failure clears the stored token.
                    _prefs.Authentication.SetValue(string.Empty);
                    // Only invalid credentials count toward the lockout and show the password
                    // error; a wrapped ServiceUnavailable, for example, is logged and the form is
                    // left as it is.
                    if (messageException.code != ErrorCode.INVALID_EMAIL_AND_PASSWORD)
                    {
                        _logger.Error(messageException);
                        return;
                    }
                    _loginTimeout.CaptureUnsuccessfulLoginAttempt(messageException.code);
                    _loginForm.ShowIncorrectPasswordError();
                }, QueueClientConnectionFailureToast);
            
            performanceTracking.Finish();
        }
        
        /// <summary>
        /// Starts a submission outside the click stream, so it is not queued behind clicks that are
        /// already being handled.
        /// </summary>
        private void HandleSubmitLoginFormShortcut()
        {
            SubmitLoginForm(this.GetCancellationTokenOnDestroy()).Forget();
        }
        
        private async UniTask<OneOf<Success, ErrorCode, Tangle.ErrorCode>> CheckServerConnection(CancellationToken cancellationToken)
        {
            // The debugging flag short-circuits to the client-side connect failure without calling
            // the backend.
            if (simulateNoWifi) return Tangle.ErrorCode.ConnectToBackendFailed;
            
            try
            {
                // Info serves as a reachability probe, and its result is discarded. Server
                // rejections map to their code and HTTP failures to ServiceUnavailable; any other
                // exception propagates to the caller.
                await _backendProvider.Info(cancellationToken);
                return new Success();
            }
            catch (MessageException msgEx)
            {
                return msgEx.code;
            }
            catch (HttpRequestException requestEx)
            {
                _logger.Exception(requestEx);
                return ErrorCode.ServiceUnavailable;
            }
        }

        
        private async UniTask<OneOf<Success, ErrorCode, Tangle.ErrorCode>> CheckEmailIsValid(string email, CancellationToken cancellationToken)
        {
            // Unlike the server check, this path ignores simulateNoWifi and tests connectivity
            // through Utilities.CheckForInternetConnection.
            if (!Utilities.CheckForInternetConnection()) return Tangle.ErrorCode.ConnectToBackendFailed;
            
            try
            {
                await _backendProvider.CheckEmail(email, cancellationToken);
                return new Success();
            }
            catch (MessageException messageException)
            {
                return messageException.code;
            }
            catch (HttpRequestException requestEx)
            {
                _logger.Exception(requestEx);
                return ErrorCode.ServiceUnavailable;
            }
        }

        
        private async UniTask<OneOf<User, MessageException, Tangle.ErrorCode>> AttemptUserLogIn(
            string email, string password,CancellationToken cancellationToken)
        {
            if (!Utilities.CheckForInternetConnection()) return Tangle.ErrorCode.ConnectToBackendFailed;
            
            try
            {
                var user = await _backendProvider.Login(email, password, cancellationToken);
                return user;
            }
            catch (MessageException exception)
            {
                return exception;
            }
            catch (HttpRequestException requestEx)
            {
                _logger.Exception(requestEx);
                // HTTP failures are wrapped into a MessageException with ServiceUnavailable, so
                // the caller handles them on the server-error branch rather than the client one.
                return new MessageException(requestEx.Message, ErrorCode.ServiceUnavailable, HttpStatusCode.ServiceUnavailable, null, requestEx);
            }
        }
        
        
        private void QueueServerConnectionFailureToast(JalroLix.AbsurdServer.ErrorCode serverErrorCode)
        {
            _loginViewErrorToast = _notifications.QueueToast<ErrorToastData>(new ErrorToastData(serverConnectionFailed.GetLocalizedResult()));
            _logger.Error($"Connection to backend servers failed, errorCode: {serverErrorCode}");
        }
        
        /// <summary>
        /// Used for client-side codes, including the simulated no-WiFi case and failed internet
        /// checks.
        /// </summary>
        private void QueueClientConnectionFailureToast(Tangle.ErrorCode clientErrorCode)
        {
            _loginViewErrorToast = _notifications.QueueToast<ErrorToastData>(new ErrorToastData(noInternetConnection.GetLocalizedResult()));
            _logger.Error($"Connection from client failed, errorCode: {clientErrorCode}");
        }
    }
}
