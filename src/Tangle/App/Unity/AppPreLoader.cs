/*
 * Loads remote configuration before anything else. On success it additively loads the App scene.
 * On failure it shows a native dialog naming the kind of failure, then either quits or, when the
 * stored email input contains "support", updates that user's support login status with false
 * instead of quitting.
 */
using System;
using System.Threading;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Zenject;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tangle.App.Unity
{
    public class AppPreLoader : IInitializable, IDisposable
    {
        CancellationTokenSource _cts;
        readonly ZenjectSceneLoader _sceneLoader;
        readonly IRemoteConfiguration _remoteConfiguration;

        public AppPreLoader(
            ZenjectSceneLoader sceneLoader,
            IRemoteConfiguration remoteConfiguration)
        {
            _sceneLoader = sceneLoader;
            _remoteConfiguration = remoteConfiguration;
        }
        
        public async void Initialize()
        {
            _cts = new CancellationTokenSource();
            var result = await _remoteConfiguration.Load(_cts.Token).AsUniTask();
            // Success is the first case of the result, and any other case supplies the error.
            if (result.TryPickT0(out _, out var error))
            {
                await _sceneLoader.LoadSceneAsync("App", LoadSceneMode.Additive);
                return;
            }

            // Each of the three error cases maps to a fixed reason string shown in the dialog.
            var reason = error.Match(
                internetUnreachable => "Internet Unreachable",
                connectionFailed => "Connection Failed",
                unhandledError => "Unexpected Error");
            await NativeDialog.Show("Failed To Load", "Tangle failed to load. Please try reopening the app.\n" +
                                                      "Reason: " + reason,
                "Quit", _cts.Token);

            if (PlayerPrefs.GetString("emailInput").Trim().Contains("support"))
            {
                ExitFlowPopupNotifications.updateSupportUserLoginStatus(PlayerPrefs.GetString("emailInput"), false).Forget();
            }
            else
            {
                Application.Quit();
            }
        }

        public void Dispose()
        {
            // Releases the source created in Initialize.
            CancellationTokenSourceUtility.Release(ref _cts);
        }

    }
}
