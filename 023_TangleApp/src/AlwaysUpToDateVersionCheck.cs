using System.Threading;
using System.Threading.Tasks;

namespace Tangle.App
{
    /// <summary>
    /// Version check that never contacts anything and always reports UpToDate.
    /// </summary>
    public class AlwaysUpToDateVersionCheck : AbstractVersionCheck
    {
        public AlwaysUpToDateVersionCheck(ITangleLogger logger) : base(logger) { }

        /// <summary>
        /// Completes synchronously and ignores the token, so it never reports Cancelled.
        /// </summary>
        public override Task<VersionCheckResult> CheckVersion(CancellationToken cancellationToken)
            => Task.FromResult(VersionCheckResult.UpToDate);
    }
}
