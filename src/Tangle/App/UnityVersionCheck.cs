/*
 * Decides whether the running app is current by comparing its version with the one published in
 * remote configuration for the build environment. The check runs once when the service connects
 * and then every five minutes until disconnect. CheckVersion reloads the configuration, runs the
 * static CompareVersions and raises Checked itself, so the connect path and the poll loop both
 * report through it. ConnectInternal turns the first result into a connection outcome.
 * DisconnectInternal cancels the lifecycle token to stop polling, then waits for the loop to
 * finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using OneOf.Types;
using UnityEngine;

namespace Tangle.App
{
    public class UnityVersionCheck : AbstractVersionCheck
    {
        private static string EnvironmentName =>
            Application.isEditor ? "editor" :
            Debug.isDebugBuild ? "debug" :
            "release";

        private readonly AppVersion _currentVersion;
        private readonly IRemoteConfiguration _config;
        private Task _pollingTask;

        public UnityVersionCheck(
            ITangleLogger logger,
            IRemoteConfiguration config
        ) : base(logger)
        {
            _config = config;
            _currentVersion = AppVersion.FromString(Application.version, true);
        }

        /// <summary>
        /// The result depends only on the passed configuration and version and on the current
        /// environment, so it needs no instance.
        /// </summary>
        public static VersionCheckResult CompareVersions(IRemoteConfiguration config, AppVersion currentVersion)
        {
            var result = VersionCheckResult.Unknown;

            // With no entry for the current environment the result stays Unknown. ConnectInternal
            // treats Unknown as an error, and the poll loop treats it like a forced update.
            if (config.AppAttributes.VersionNumber.TryGetValue(EnvironmentName, out var versionString))
            {
                var onlineVersion = AppVersion.FromString(versionString, true);
                
                // Only a higher online major forces an update. A higher minor or revision asks for
                // a manual update only when every higher part is equal, and an online version with
                // a lower higher part counts as up to date. Traced: online 3.3.0 against current
                // 3.2.9 gives ManualUpdateRequired, and 2.9.9 against 3.0.0 gives UpToDate.
                if (onlineVersion.Major <= currentVersion.Major)
                {
                    // Online 3.1.5 against current 3.2.0 passes this test and ends UpToDate
                    // despite its higher revision, because the minors differ.
                    if (onlineVersion.Minor <= currentVersion.Minor)
                    {
                        if (onlineVersion.Revision <= currentVersion.Revision)
                        {
                            // up to date
                            // case 1: (.3).2.1 <= 3.2.1
                            result = VersionCheckResult.UpToDate;
                        }
                        else if (onlineVersion.Revision > currentVersion.Revision && onlineVersion.Minor == currentVersion.Minor && onlineVersion.Major == currentVersion.Major)
                        {
                            // manual update
                            // case 2: (.3).2.2 > 3.2.0
                            result = VersionCheckResult.ManualUpdateRequired;
                        }
                        else
                        {
                            // up to date
                            result = VersionCheckResult.UpToDate;
                        }
                    }
                    else if (onlineVersion.Minor > currentVersion.Minor && onlineVersion.Major == currentVersion.Major)
                    {
                        // manual update
                        // case 4: (.3).3.1 > 3.2.0
                        result = VersionCheckResult.ManualUpdateRequired;
                    }
                    else
                    {
                        // up to date
                        result = VersionCheckResult.UpToDate;
                    }
                }
                else if (onlineVersion.Major > currentVersion.Major)
                {
                    // force update
                    // case 6: 4.0.0 > 3.2.2
                    result = VersionCheckResult.ForceUpdate;
                }
            }

            return result;
        }

        protected override async Task<ServiceConnectionResult> ConnectInternal(CancellationToken cancellationToken)
        {
            // Joins the connect token with the lifecycle token, so the first check stops on either
            // one. The using disposes the linked source when this method returns, which is why
            // polling takes the lifecycle token directly.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
                LifecycleCancellationTokenSource.Token,
                cancellationToken
            );
            var result = await CheckVersion(linkedCts.Token);

            // Polling starts whatever the first result was, ForceUpdate included.
            _pollingTask = PollVersionCheckUntilDisconnect(TimeSpan.FromMinutes(5), LifecycleCancellationTokenSource.Token);

            switch (result)
            {
                case VersionCheckResult.Cancelled:
                    return new ServiceConnectionError(new Cancelled());
                case VersionCheckResult.UpToDate:
                case VersionCheckResult.ManualUpdateRequired:
                    return new Success();
                case VersionCheckResult.ForceUpdate:
                    return new ServiceConnectionError(new InvalidVersionError());
                default:
                    _logger.Error($"Unhandled {nameof(VersionCheckResult)}: {result}");
                    return new ServiceConnectionError(new UnknownError());
            }
        }
        
        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Cancelling here is what ends the poll loop. The ?. skips the call when no lifecycle
            // source exists.
            LifecycleCancellationTokenSource?.Cancel();

            if (_pollingTask != null) await _pollingTask;
        }

        public override async Task<VersionCheckResult> CheckVersion(CancellationToken cancellationToken)
        {
            // When no lifecycle source exists, the load is bound by the caller's token alone.
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
                LifecycleCancellationTokenSource == null 
                    ? new CancellationToken[] { cancellationToken } 
                    : new CancellationToken[] { cancellationToken, LifecycleCancellationTokenSource.Token }
            );
            // Any exception from the load, cancellation included, propagates to the caller; only
            // the poll loop catches cancellation.
            await _config.Load(linkedCts.Token);

            var result = CompareVersions(_config, _currentVersion);

            // Raised here rather than by callers, so the connect check, each poll and any outside
            // call all notify listeners.
            InvokeCheckedEvent(result);

            return result;
        }

        private async Task PollVersionCheckUntilDisconnect(TimeSpan interval, CancellationToken cancellationToken)
        {
            // The try sits inside the loop, so a caught cancellation returns to this condition,
            // which ends the loop once the token is cancelled. Other exceptions escape and fault
            // _pollingTask, and DisconnectInternal's await rethrows them.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await UniTask.Delay(interval, cancellationToken: cancellationToken);

                    var result = await CheckVersion(cancellationToken);

                    // Checked has already been raised inside CheckVersion, so this only adds the
                    // authorization signal.
                    if (result == VersionCheckResult.Unknown || result == VersionCheckResult.ForceUpdate)
                        SendAuthorizationInvalidEvent();
                }
                catch (OperationCanceledException) { }
            }
        }
    }
}
