/*
 * Runs the app's startup sequence once Zenject initializes it. It shows the splash, loads remote
 * configuration and checks the version, and updates the patcher and then the app if a patch is
 * requested or the version demands it. It then asks for webcam and microphone permission, runs
 * every ILoadable in parallel, and opens the app with any command-line login and server name. One
 * CancellationTokenSource, created at the start of Load, is passed to each step and is cancelled
 * by Dispose, which also closes the app. Load must run before UpdateRequired, which reads
 * _cts.Token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Update;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class AppLoader : IInitializable, IDisposable
    {
        readonly TangleApp _app;
        /// <summary>
        /// Created anew by each Load call and null until then, hence the null-conditional cancel in
        /// Dispose.
        /// </summary>
        CancellationTokenSource _cts;

        readonly Splash _splash;
        readonly List<ILoadable> _loadables;
        readonly TangleUpdater _updater;
        readonly IRemoteConfiguration _remoteConfiguration;
        readonly IVersionCheck _versionCheck;
        readonly PatcherLogger _patcherLogger;

        public AppLoader(
            TangleApp app,
            Splash splash,
            IRemoteConfiguration config,
            IVersionCheck versionCheck,
            TangleUpdater updater,
            List<ILoadable> loadables,
            PatcherLogger patcherLogger)
        {
            _app = app;
            _splash = splash;
            _updater = updater;
            _loadables = loadables;
            _remoteConfiguration = config;
            _versionCheck = versionCheck;
            _patcherLogger = patcherLogger;
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _app?.Close();
        }

        /// <summary>
        /// Asks for the webcam first and the microphone second. A refused webcam returns false
        /// without asking for the microphone, and true comes only when both are granted.
        /// </summary>
        async UniTask<bool> RequestDeviceAuthorization()
        {
            await Application.RequestUserAuthorization(UserAuthorization.WebCam);

            if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
                return false;

            await Application.RequestUserAuthorization(UserAuthorization.Microphone);

            if (!Application.HasUserAuthorization(UserAuthorization.Microphone))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true only when an app update was downloaded and applied. A failed patcher
        /// download returns false before the app update is tried, and a failed app download falls
        /// through to NO_UPDATE_TEXT and also returns false.
        /// </summary>
        async UniTask<bool> UpdateRequired()
        {
            await _remoteConfiguration.Load(_cts.Token);
            var versionCheckResult = await _versionCheck.CheckVersion(_cts.Token);

            if (TangleUpdater.IsPatchRequested() || versionCheckResult == VersionCheckResult.VersionOnUpdateRequired)
            {
                // Cleared before any update step, so the request is consumed even if the steps
                // below fail.
                TangleUpdater.ClearPatchRequest();

                // Update patcher
                _splash.SetStatus("PATCHER_LOADING_TEXT");
                if (await _updater.CheckForPatcherUpdate(_remoteConfiguration, _cts.Token))
                {
                    _splash.SetStatus("PATCHER_DOWNLOADING_TEXT");
                    if (await _updater.DownloadPatcherUpdates(_cts.Token))
                    {
                        _splash.SetStatus("PATCHER_UPDATING_TEXT");
                        await _updater.ApplyPatcherUpdates(_cts.Token);
                    }
                    else
                    {
                        Debug.LogError("Unable to update patcher");
                        return false;
                    }
                }

                // Update tangle
                _splash.SetStatus("LOADING_TEXT");
                if (await _updater.CheckForUpdate(_cts.Token))
                {
                    _splash.SetStatus("DOWNLOADING_TEXT");
                    if (await _updater.DownloadUpdates(_cts.Token))
                    {
                        _splash.SetStatus("RESTARTING_TEXT");
                        //Write current version to patcher state
                        _patcherLogger.SetTangleVersionBeforeUpdate(AppVersion.FromString(Application.version, true));
                        await _updater.ApplyUpdates(_cts.Token);
                        return true;
                    }
                    else
                    {
                        Debug.LogError("Unable to update tangle");
                    }
                }
            }
            else
            {
                // Cleanup runs only on the path where no patch is requested and no version update
                // is required.
                _updater.Cleanup();
            }

            _splash.SetStatus("NO_UPDATE_TEXT");
            return false;
        }

        bool TryGetCommandLineLoginCredentials(out string email, out string password)
        {
            var args = Environment.GetCommandLineArgs();
            // The bound stops two short of the end, so a match always has an email and a password
            // after it. For args [exe, --login, a, b] the loop checks indices 0 and 1 and returns
            // a and b; null args give a bound of -2 and skip the loop.
            for (var i = 0; i < (args?.Length ?? 0) - 2; ++i)
            {
                if (args[i] != "--login")
                    continue;

                email = args[i + 1];
                password = args[i + 2];
                return true;
            }

            email = null;
            password = null;
            return false;
        }

        bool TryGetCommandLineServerName(out string serverName)
        {
            var args = Environment.GetCommandLineArgs();
            // The same scan with one value: --server is matched only when a name follows it.
            for (var i = 0; i < (args?.Length ?? 0) - 1; ++i)
            {
                if (args[i] != "--server")
                    continue;

                serverName = args[i + 1];
                return true;
            }

            serverName = null;
            return false;
        }

        /// <summary>
        /// async void entry point for Zenject. Cancellation is swallowed rather than thrown, while
        /// other exceptions, such as the permission failure, are not.
        /// </summary>
        public async void Initialize()
        {
            await Load().SuppressCancellationThrow();
        }

        public async UniTask<TangleApp> Load(bool showSplash = true, string authToken = null)
        {
            // -1 lets the platform use its default frame rate.
            Application.targetFrameRate = -1;
            if (!SRDebug.IsInitialized)
                SRDebug.Init();

            _cts = new CancellationTokenSource();
            if (showSplash)
                await _splash.Begin(_cts.Token);
            else
                _splash.gameObject.SetActive(false);

            // A true result means an update was applied, and only outside the editor does Load
            // stop here, returning null instead of the app.
            if (await UpdateRequired())
            {
                // in editor we want to continue even if it's broken
                if (!Application.isEditor)
                {
                    Debug.Log("Update required, tangle should be quitting");
                    return null;
                }
            }

            bool authorized = await RequestDeviceAuthorization();

            // Raised only after the update step, so a refused permission still lets updates run
            // first.
            if (!authorized)
                throw new ApplicationException("Microphone and Webcam permission are required to use tangle.");

            // run remaining startup tasks
            if (_loadables != null)
                await UniTask.WhenAll(_loadables.Select(l => l.Load(_cts.Token)));

            // quit gracefully on quit
            Application.wantsToQuit += () =>
            {
                // Closes the app only if it is still open and always returns true, so quitting is
                // never blocked.
                if (!_app.IsClosed)
                    _app.Close();
                return true;
            };

            // login from command line if provided
            TryGetCommandLineLoginCredentials(out var email, out var password);
            // Both lookups leave their values null when the flags are absent, and those nulls go
            // to Open together with authToken.
            TryGetCommandLineServerName(out var serverName);

            // login
            await _app.Open(email, password, authToken, serverName, _cts.Token)
                .SuppressCancellationThrow();

            var logHandler = new SilentLogHandler();

            if (showSplash)
                await _splash.End(_cts.Token);

            return _app;
        }
    }
}
