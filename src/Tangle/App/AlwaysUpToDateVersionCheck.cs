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

        /// <summary>
        /// Reports UpToDate through Checked when the client connects, as the polling checks do,
        /// so the notifications that follow an update still run.
        /// </summary>
        protected override Task<ServiceConnectionResult> ConnectInternal(CancellationToken cancellationToken)
        {
            InvokeCheckedEvent(VersionCheckResult.UpToDate);
            return base.ConnectInternal(cancellationToken);
        }
    }
}
