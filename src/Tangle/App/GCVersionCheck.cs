/*
 * Checks the running app's version against a remote HTTP service, once when the service connects
 * and then every five minutes until disconnect. CheckVersion sends one queued request whose path
 * carries the build environment and the current version, and turns the response status into a
 * VersionCheckResult. ConnectInternal maps the first result to a connection outcome, while the
 * poll loop only raises events. Both paths report their result through the Checked event.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using OneOf.Types;
using Tangle.App.Queue;
using Tangle.App.Telemetry;
using UnityEngine;

namespace Tangle.App
{
    public class GCVersionCheck : AbstractVersionCheck
    {
        private const string API_URL = "https://version-service.example/version-check2";

        /// <summary>
        /// The editor test comes first, so a debug build run in the editor still reports "editor".
        /// </summary>
        private static string EnvironmentName =>
            Application.isEditor ? "editor" :
            Debug.isDebugBuild ? "debug" :
            "release";

        private readonly IPerformanceTracker _performanceTracker;
        /// <summary>
        /// Parsed once at construction, so every request this instance sends carries the same
        /// version.
        /// </summary>
        private readonly AppVersion _currentVersion;
        private readonly HttpRequestQueue _httpRequestQueue;

        /// <summary>
        /// Set by ConnectInternal and awaited by DisconnectInternal, which skips the wait while it
        /// is still null.
        /// </summary>
        private Task _pollingTask;

        public GCVersionCheck(
            IPerformanceTracker performanceTracker,
            ITangleLogger logger,
            HttpRequestQueue httpRequestQueue
        ) : base(logger)
        {
            _performanceTracker = performanceTracker;
            _currentVersion = AppVersion.FromString(Application.version, true);
            _httpRequestQueue = httpRequestQueue;
        }

        protected override async Task<ServiceConnectionResult> ConnectInternal(CancellationToken cancellationToken)
        {
            var result = await CheckVersion(cancellationToken);
            InvokeCheckedEvent(result);

            // Polling starts even when this first check failed or asked for a forced update; it
            // follows the lifecycle token (the connect token is disposed once Connect returns),
            // so it ends on disconnect.
            _pollingTask = PollVersionCheckUntilDisconnect(TimeSpan.FromMinutes(5), LifecycleCancellationTokenSource.Token);

            // ManualUpdateRequired counts as success, so only a forced update blocks the
            // connection. Unknown, the result of a failed request, reaches the default branch and
            // is logged as an error.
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
            // Waits for the poll loop to end, which the disconnect's cancelling of the lifecycle
            // token brings about.
            if (_pollingTask != null) await _pollingTask;
        }

        private async Task PollVersionCheckUntilDisconnect(TimeSpan interval, CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // The delay comes before the check, so the first poll runs five minutes after
                    // connect. Cancelling during the wait throws into the catch below.
                    await UniTask.Delay(interval, cancellationToken: cancellationToken);

                    var result = await CheckVersion(cancellationToken);

                    // A failed request (Unknown) is treated the same as a forced update here.
                    if (result == VersionCheckResult.Unknown || result == VersionCheckResult.ForceUpdate)
                        SendAuthorizationInvalidEvent();

                    InvokeCheckedEvent(result);
                }
            }
            catch (OperationCanceledException)
            {
                // The catch sits outside the loop, so any cancellation ends polling for good.
                // Other exceptions fault _pollingTask, and DisconnectInternal's await rethrows
                // them.
                _logger.Info("GCVersionCheck.PollVersionCheckUntilDisconnect was cancelled.");
            }
        }

        public override async Task<VersionCheckResult> CheckVersion(CancellationToken cancellationToken)
        {
            // Checked before the span is opened, so an already-cancelled call records no span.
            if (cancellationToken.IsCancellationRequested)
            {
                return VersionCheckResult.Cancelled;
            }

            var performanceTracking =
                _performanceTracker.GetOrCreateActiveSpan(
                    "Version Check",
                    nameof(GCVersionCheck),
                    nameof(CheckVersion),
                    null
                );

            // Unknown stays the result for a request that does not complete and for any status
            // code not mapped below.
            var result = VersionCheckResult.Unknown;
            try
            {
                var endpoint = new Uri($"{API_URL}/{EnvironmentName}/{_currentVersion}/");
                var versionGetRequest = await _httpRequestQueue.QueueRequestAsync(
                    cancellationToken,
                    endpoint,
                    0
                );

                // Returning here still runs the finally block, so the span is finished on this
                // path too.
                if (versionGetRequest.Status != QueuedStatus.Completed) return result;
                
                // For example, a 205 reply gives ManualUpdateRequired, a 426 gives ForceUpdate,
                // and a 404 or 500 keeps Unknown.
                result = versionGetRequest.Response.StatusCode switch
                {
                    HttpStatusCode.OK => VersionCheckResult.UpToDate,
                    HttpStatusCode.ResetContent => VersionCheckResult.ManualUpdateRequired,
                    HttpStatusCode.UpgradeRequired => VersionCheckResult.ForceUpdate,
                    _ => result
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the queued request becomes a result value rather than an
                // exception, so callers get Cancelled.
                return VersionCheckResult.Cancelled;
            }
            finally
            {
                performanceTracking.Finish();
            }

            return result;
        }
    }
}
