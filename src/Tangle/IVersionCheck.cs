/*
 * Defines the outcomes of a client version check and the service that runs it. CheckVersion
 * returns one result, and the interface also exposes a Checked event carrying a result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tangle
{
    public enum VersionCheckResult
    {
        Cancelled,
        Error,
        UpToDate,
        OptionalUpdateAvailable,
        RequiredUpdateAvailable,
        /// <summary>
        /// Every name from here down aliases one of the five values above. A switch over the five
        /// covers them all, and listing an alias beside its target as a case label fails to
        /// compile.
        /// </summary>
        Unknown = Error,
        ManualUpdateRequired = OptionalUpdateAvailable,
        ForceUpdate = RequiredUpdateAvailable,
        Normal = UpToDate,
        OptionalUpdate = OptionalUpdateAvailable,
        Outdated = RequiredUpdateAvailable,
        VersionOnUpdateRequired = RequiredUpdateAvailable,
    }

    public interface IVersionCheck : IClientAuthorizationMonitor
    {
        event Action<VersionCheckResult> Checked;
        Task<VersionCheckResult> CheckVersion(
            CancellationToken cancellationToken);
    }
}
