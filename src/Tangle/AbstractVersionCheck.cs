/*
 * Base for version checks that run as client services. Subclasses implement CheckVersion and
 * report outcomes through the protected helpers, which raise Checked or AuthorizationInvalid with
 * the logger's Exception member as the error callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core;
using JalroLix.Core.Unity;

namespace Tangle
{
    public abstract class AbstractVersionCheck : ClientService, IVersionCheck
    {
        public event Action<VersionCheckResult> Checked;
        public event Action<IAuthorizationMonitor> AuthorizationInvalid;
        
        
        protected AbstractVersionCheck(ITangleLogger logger) : base(logger)
        {
        }

        protected void InvokeCheckedEvent(VersionCheckResult result)
        {
            Checked?.SafeInvoke(result, _logger.Exception);
        }

        protected void SendAuthorizationInvalidEvent()
        {
            // Passes this instance as the IAuthorizationMonitor argument, so one of the inherited
            // interfaces must supply that type.
            AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
        }
        
        public abstract Task<VersionCheckResult> CheckVersion(CancellationToken cancellationToken);
    }
}
