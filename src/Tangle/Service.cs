/*
 * Base for runtime services. It keeps the two fields that define connection state, a lifecycle
 * token source and a pending-connect completion source, and raises ServiceConnected and
 * ServiceDisconnected with the logger's Exception member as the error callback. Subclasses such as
 * ClientService drive the fields.
 */
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using DarkRift;

namespace Tangle
{
    /// <summary>
    /// The base class for all the runtime services
    /// </summary>
    public abstract class Service : IService
    {
        protected readonly ITangleLogger _logger;
        
        protected CancellationTokenSource LifecycleCancellationTokenSource;
        protected TaskCompletionSource<ServiceConnectionResult> ConnectTaskCompletionSource;
        
        /// <summary>
        /// Connected means no connect is pending and a lifecycle source exists that is not
        /// cancelled; a null source fails the property pattern.
        /// </summary>
        public bool IsConnected => ConnectTaskCompletionSource == null && LifecycleCancellationTokenSource is
        {
            IsCancellationRequested: false
        };
        /// <summary>
        /// Connecting holds only while a completion source exists and its task is unfinished; a
        /// completed but uncleared source makes both properties false.
        /// </summary>
        public bool IsConnecting => ConnectTaskCompletionSource != null && !ConnectTaskCompletionSource.Task.IsCompleted;

        public event System.Action<Service> ServiceConnected;
        public event System.Action<Service, ServiceDisconnectReason> ServiceDisconnected;

        protected Service(ITangleLogger logger)
        {
            _logger = logger;
        }

        protected void SendServiceConnectedEvent()
        {
            ServiceConnected?.SafeInvoke(this, _logger.Exception);
        }

        protected void InvokeServiceDisconnectedEvent(ServiceDisconnectReason reason)
        {
            ServiceDisconnected?.SafeInvoke(this, reason, _logger.Exception);
        }
    }
}
